// Stand-in for the company library (Dendrit.Api.ComponentParameter): the parameters of a catalogue
// component that family parameters can be mapped to, read from the <Parameter Id Name Unit/>
// elements of ComponentMapper/ComponentCatalogue.xml beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dendrit.Api.ComponentParameter
{
    public class ComponentParameterInfo
    {
        public ComponentParameterInfo(string name, string description, string unit)
        {
            Name = name;
            Description = description;
            Unit = unit;
        }

        /// <summary>The parameter's id.</summary>
        public string Name { get; }
        public string Description { get; }
        public string Unit { get; }
    }

    public class ComponentParameterObjectFactory
    {
        private static readonly Lazy<XElement> Catalogue = new Lazy<XElement>(() => XElement.Load(
            Path.Combine(Path.GetDirectoryName(typeof(ComponentParameterObjectFactory).Assembly.Location), "ComponentMapper", "ComponentCatalogue.xml")));

        /// <summary>The component's parameters in catalogue order; none for an unknown component.</summary>
        public IEnumerable<ComponentParameterInfo> TryGetComponentParameterInfos(string componentId)
            => Catalogue.Value.Elements("Component")
                .Where(c => (string)c.Attribute("Id") == componentId)
                .SelectMany(c => c.Elements("Parameter"))
                .Select(p => new ComponentParameterInfo((string)p.Attribute("Id"), (string)p.Attribute("Name"), (string)p.Attribute("Unit") ?? string.Empty))
                .ToList();
    }
}
