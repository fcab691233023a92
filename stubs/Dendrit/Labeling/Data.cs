// Stand-in for the company library (Dendrit.Labeling.Data): labeling templates and parameter
// mappings. A template is a named list of settings; a labeling setting fills a Revit parameter
// with a text whose {Property} placeholders name properties of a calculation-result class, a
// parameter-mapping setting copies one property of such a class into a Revit parameter.
using System.Collections.Generic;
using Dendrit.Labeling.Data.Types;

namespace Dendrit.Labeling.Data
{
    public interface ILabelingTemplate
    {
        string DisplayName { get; }

        IEnumerable<LabelingSetting> GetLabelingSettings();
    }

    public interface IParameterMapping
    {
        string DisplayName { get; }

        IEnumerable<ParameterMappingSetting> GetParameterMappingSettings();
    }

    /// <summary>A named list of settings of type T, read from and written to one file.</summary>
    public class Template<T> : ILabelingTemplate, IParameterMapping, ISettingsTemplate
    {
        public Template(string displayName, IEnumerable<T> settings)
        {
            DisplayName = displayName;
            Settings = new List<T>(settings);
        }

        public string DisplayName { get; }
        public List<T> Settings { get; }

        public IEnumerable<LabelingSetting> GetLabelingSettings() => Settings.ToArrayOf<LabelingSetting, T>();

        public IEnumerable<ParameterMappingSetting> GetParameterMappingSettings() => Settings.ToArrayOf<ParameterMappingSetting, T>();

        System.Collections.IEnumerable ISettingsTemplate.SettingObjects => Settings;

        public override string ToString() => DisplayName;
    }

    internal interface ISettingsTemplate
    {
        string DisplayName { get; }

        System.Collections.IEnumerable SettingObjects { get; }
    }

    internal static class TemplateExtensions
    {
        public static IEnumerable<TOut> ToArrayOf<TOut, TIn>(this List<TIn> settings)
        {
            foreach (var setting in settings)
            {
                if (setting is TOut s)
                {
                    yield return s;
                }
            }
        }
    }
}

namespace Dendrit.Labeling.Data.Types
{
    /// <summary>Writes Text, with {Property} placeholders filled from an object of the class, into the Revit parameter.</summary>
    public class LabelingSetting
    {
        public LabelingSetting(string beschriftungBauteilKlasseTypeName, string revitParameter, string text)
        {
            BeschriftungBauteilKlasseTypeName = beschriftungBauteilKlasseTypeName;
            RevitParameter = revitParameter;
            Text = text;
        }

        public string BeschriftungBauteilKlasseTypeName { get; }
        public string RevitParameter { get; }
        public string Text { get; }
    }

    /// <summary>Copies one property (Merkmal) of an object of the class into the Revit parameter.</summary>
    public class ParameterMappingSetting
    {
        public ParameterMappingSetting(string beschriftungBauteilKlasseTypeName, string beschriftungsBauteilKlasseDisplayName,
            string beschriftungBauteilMerkmalTypeName, string revitParameter)
        {
            BeschriftungBauteilKlasseTypeName = beschriftungBauteilKlasseTypeName;
            BeschriftungsBauteilKlasseDisplayName = beschriftungsBauteilKlasseDisplayName;
            BeschriftungBauteilMerkmalTypeName = beschriftungBauteilMerkmalTypeName;
            RevitParameter = revitParameter;
        }

        public string BeschriftungBauteilKlasseTypeName { get; }
        public string BeschriftungsBauteilKlasseDisplayName { get; }
        public string BeschriftungBauteilMerkmalTypeName { get; }
        public string RevitParameter { get; }
    }
}
