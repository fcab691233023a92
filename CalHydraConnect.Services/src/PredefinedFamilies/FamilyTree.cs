namespace CalHydraConnect.Services.PredefinedFamilies
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Serialization;

    
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://dendrit.net/FamilyTree.xsd")]
    [XmlRootAttribute(Namespace="http://dendrit.net/FamilyTree.xsd", IsNullable=false)]
    public class FamilyTree {
        
        private FamilyTree[] treeItemField;
        
        private string nameField;
        
        private string uniqueNameField;
        
        private string rfaFileField;
        
        /// <remarks/>
        [XmlElementAttribute("TreeItem")]
        public FamilyTree[] TreeItem {
            get {
                return this.treeItemField;
            }
            set {
                this.treeItemField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public string UniqueName {
            get {
                return this.uniqueNameField;
            }
            set {
                this.uniqueNameField = value;
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute()]
        public string RfaFile {
            get {
                return this.rfaFileField;
            }
            set {
                this.rfaFileField = value;
            }
        }

        public override string ToString()
        {
            string rfaFileString = string.Empty;
            if (!string.IsNullOrEmpty(this.RfaFile))
            {
                rfaFileString = ", '" + this.RfaFile + "'";
            }
            string childrenString = string.Empty;
            if (this.TreeItem?.Any() ?? false)
            {
                childrenString = ", Children=" + this.TreeItem.Length.ToString();
            }

            return $"'{this.Name}'{rfaFileString}{childrenString}";
        }
    }
}
