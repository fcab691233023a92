/*
 * Reads and writes a mapping from piping system names to media as XML, with the same serializer
 * setup for both directions. Loading shows any failure in a message box and returns null instead
 * of throwing. Saving skips a null mapping and lets file errors reach the caller.
 */
using System.Xml;
using Dendrit.Common.XmlSerialization;
using CalHydraConnect.Ui.Properties;
using System;
using System.Windows;

namespace CalHydraConnect.Ui.PipeSystemMapping.Contracts
{
    public class PipeSystemMapping
    {
        public PipeSystemMapping(PipeSystemMappingItem[] items)
        {
            Items = items;
        }
        
        public PipeSystemMappingItem[] Items { get; }
        
        public static PipeSystemMapping? LoadFromFile(string fileName)
        {
            try
            {
                ObjectSerializer objectSerializer =
                    new ObjectSerializer([typeof(PipeSystemMapping), typeof(PipeSystemMappingItem)]);
                XmlDocument xmlDocument = new XmlDocument();
                // Any exception from this point on is caught below, including a missing file,
                // malformed XML or a failed deserialization.
                xmlDocument.Load(fileName);

                return objectSerializer.DeserializeXmlDocumentObject<PipeSystemMapping>(xmlDocument);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    string.Format(Resources.PipeSystemMapping_ErrorWhenLoadingFile, fileName) +
                    "\n" +
                    ex.Message);

                return null;
            }
        }
        
        public static void SaveToFile(string fileName, PipeSystemMapping pipeSystemMapping)
        {
            // A null mapping writes nothing, so an existing file keeps its contents.
            if (pipeSystemMapping is null) return;
            
            ObjectSerializer objectSerializer =
                new ObjectSerializer([typeof(PipeSystemMapping), typeof(PipeSystemMappingItem)]);
            XmlDocument xmlDocument = objectSerializer.SerializeObjectToXmlDocument(pipeSystemMapping);
            
            xmlDocument.Save(fileName);
        }
    }
}
