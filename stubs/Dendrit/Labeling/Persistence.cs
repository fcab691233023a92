// Stand-in for the company library (Dendrit.Labeling.Data.Persistence): the template sets of a
// project and their files. Labeling templates are "<name>.beschriftungsvorlage" files, parameter
// mappings "<name>.paramMapping" files: <Template Name=".." Selected="true|false"> with one child
// element per setting, written by the ObjectSerializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Dendrit.Common.XmlSerialization;

namespace Dendrit.Labeling.Data.Persistence
{
    public class LabelingTemplatesConfiguration
    {
        public LabelingTemplatesConfiguration() : this(new List<ILabelingTemplate>())
        {
        }

        public LabelingTemplatesConfiguration(IList<ILabelingTemplate> templates)
        {
            Templates = templates;
            SelectedTemplate = templates.FirstOrDefault();
        }

        public IList<ILabelingTemplate> Templates { get; }
        public ILabelingTemplate SelectedTemplate { get; set; }
    }

    public class ParameterMappingConfiguration
    {
        public ParameterMappingConfiguration() : this(new List<IParameterMapping>())
        {
        }

        public ParameterMappingConfiguration(IList<IParameterMapping> templates)
        {
            Templates = templates;
            SelectedTemplate = templates.FirstOrDefault();
        }

        public IList<IParameterMapping> Templates { get; }
        public IParameterMapping SelectedTemplate { get; set; }
    }

    /// <summary>Reads and writes the template files of one kind.</summary>
    internal static class TemplateFiles
    {
        public const string LabelingExtension = ".beschriftungsvorlage";
        public const string ParameterMappingExtension = ".paramMapping";

        public static List<(Template<T> Template, bool Selected)> Load<T>(string directory, string extension)
        {
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return new List<(Template<T>, bool)>();
            }

            var serializer = new ObjectSerializer(typeof(T));
            return Directory.EnumerateFiles(directory, "*" + extension).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(file =>
            {
                var root = XElement.Load(file);
                var settings = root.Elements().Select(e =>
                {
                    var document = new XmlDocument();
                    document.LoadXml(e.ToString());
                    return serializer.DeserializeXmlDocumentObject<T>(document);
                });
                return (new Template<T>((string)root.Attribute("Name") ?? Path.GetFileNameWithoutExtension(file), settings), (bool?)root.Attribute("Selected") ?? false);
            }).ToList();
        }

        public static void Save<T>(string directory, string extension, IEnumerable<T> templates, T selected) where T : class
        {
            Directory.CreateDirectory(directory);
            foreach (var template in templates.Cast<ISettingsTemplate>())
            {
                var name = template.DisplayName;
                var root = new XElement("Template", new XAttribute("Name", name), new XAttribute("Selected", template == selected));
                foreach (var setting in template.SettingObjects)
                {
                    root.Add(XElement.Parse(new ObjectSerializer(setting.GetType()).SerializeObjectToXmlDocument(setting).DocumentElement.OuterXml));
                }

                var fileName = string.Concat(name.Split(Path.GetInvalidFileNameChars()));
                root.Save(Path.Combine(directory, fileName + extension));
            }
        }
    }

    public static class LabelingPersistence
    {
        public static IList<ILabelingTemplate> LoadTemplatesFromDirectory<T>(string directory)
            => TemplateFiles.Load<T>(directory, TemplateFiles.LabelingExtension).Select(t => (ILabelingTemplate)t.Template).ToList();

        public static void SaveTemplatesToDirectory(string directory, IList<ILabelingTemplate> templates)
            => TemplateFiles.Save(directory, TemplateFiles.LabelingExtension, templates, null);
    }

    public static class TemplateDataPersistence
    {
        /// <summary>
        /// The templates of all directories, a name found in an earlier directory hiding later ones;
        /// the selection is the template marked selected, else the first.
        /// </summary>
        public static LabelingTemplatesConfiguration LoadTemplateDataFromDirectory<T>(params string[] directories)
        {
            var loaded = directories.SelectMany(d => TemplateFiles.Load<T>(d, TemplateFiles.LabelingExtension))
                .GroupBy(t => t.Template.DisplayName).Select(g => g.First()).ToList();
            var configuration = new LabelingTemplatesConfiguration(loaded.Select(t => (ILabelingTemplate)t.Template).ToList());
            configuration.SelectedTemplate = loaded.FirstOrDefault(t => t.Selected).Template ?? configuration.SelectedTemplate;
            return configuration;
        }

        public static void SaveTemplateDataToDirectory(string directory, LabelingTemplatesConfiguration configuration)
            => TemplateFiles.Save(directory, TemplateFiles.LabelingExtension, configuration.Templates, configuration.SelectedTemplate);
    }

    public static class ParameterMappingPersistence
    {
        public static IList<IParameterMapping> LoadParameterMappingsFromDirectory<T>(string directory)
            => TemplateFiles.Load<T>(directory, TemplateFiles.ParameterMappingExtension).Select(t => (IParameterMapping)t.Template).ToList();

        public static void SaveParameterMappingsToDirectory(string directory, IList<IParameterMapping> mappings)
            => TemplateFiles.Save(directory, TemplateFiles.ParameterMappingExtension, mappings, null);
    }

    public static class ParameterMappingDataPersistence
    {
        public static void SaveParameterMappingDataToDirectory(string directory, ParameterMappingConfiguration configuration)
            => TemplateFiles.Save(directory, TemplateFiles.ParameterMappingExtension, configuration.Templates, configuration.SelectedTemplate);
    }
}
