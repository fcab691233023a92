using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using CalHydraConnect.DimensioningService.Extensions;
using CalHydraConnect.DimensioningService.Utils;
using Dendrit.Api.Hydraulic.Cad;
using Dendrit.Api.Hydraulic.Common;
using Dendrit.Api.Hydraulic.Common.Components.Allgemein;
using Dendrit.Labeling.Data;

namespace CalHydraConnect.DimensioningService.LabelingServices
{
    /// <summary>
    /// Writes the texts of a labeling template into the label parameters of the calculated pipes
    /// (from their first section) and parts (from their component), which the label families show.
    /// Label parameters are the text parameters whose name starts with "Beschriftung".
    /// </summary>
    public class LabelingService
    {
        public const string LabelParameterPrefix = "Beschriftung";

        private static readonly Regex Placeholder = new Regex(@"\{(\w+)(?::([^}]*))?\}");

        /// <summary>
        /// Empties the label parameters of all pipes and parts of the document in a transaction of
        /// its own.
        /// </summary>
        public void ClearLabelParameters(UIApplication uiApplication)
        {
            var document = uiApplication.ActiveUIDocument.Document;
            using (var transaction = new Transaction(document, "Beschriftungen entfernen"))
            {
                transaction.Start();
                foreach (var element in new FilteredElementCollector(document).Where(e => e is MEPCurve || e is FamilyInstance))
                {
                    foreach (var parameter in element.Parameters.Where(p => p.StorageType == StorageType.String && !p.IsReadOnly
                                 && p.Definition.Name.StartsWith(LabelParameterPrefix) && !string.IsNullOrEmpty(p.AsString())))
                    {
                        parameter.Set(string.Empty);
                    }
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Needs an open transaction. A setting applies to an element when it names the class of
        /// the element's calculated object; placeholders {Property} or {Property:format} are filled
        /// from that object.
        /// </summary>
        public void Execute(UIApplication uiApplication, PipingSystem[] tradePipingSystems, IDictionary<CadHandle, Component> componentsDictionary,
            CalculationResult calculationResult, ILabelingTemplate labelingTemplate, Func<Document, string> getLocalRevitFullFileName)
        {
            if (labelingTemplate == null)
            {
                return;
            }

            var settings = labelingTemplate.GetLabelingSettings().ToArray();
            var sectionDictionary = DimensioningTools.CreateSectionDictionary(calculationResult.Sections);
            foreach (var pipingSystem in tradePipingSystems)
            {
                var labeledObjects = pipingSystem.GetPipes()
                    .Select(p => ((Element)p, (object)(sectionDictionary.TryGetValue(new CadHandle(p.Id.ToString()), out var s) ? s.FirstOrDefault() : null)))
                    .Concat(pipingSystem.GetFamilyInstances()
                        .Select(fi => ((Element)fi, (object)(componentsDictionary.TryGetValue(new CadHandle(fi.Id.ToString()), out var c) ? c : null))));

                foreach (var (element, labeledObject) in labeledObjects.Where(l => l.Item2 != null))
                {
                    foreach (var setting in settings.Where(s => s.BeschriftungBauteilKlasseTypeName == labeledObject.GetType().FullName))
                    {
                        var parameter = element.LookupParameter(setting.RevitParameter);
                        if (parameter != null && parameter.StorageType == StorageType.String && !parameter.IsReadOnly)
                        {
                            parameter.Set(FormatText(setting.Text, labeledObject));
                        }
                    }
                }
            }
        }

        private static string FormatText(string text, object labeledObject)
        {
            return Placeholder.Replace(text ?? string.Empty, m =>
            {
                var property = labeledObject.GetType().GetProperty(m.Groups[1].Value);
                if (property == null)
                {
                    return m.Value;
                }

                var value = property.GetValue(labeledObject);
                return value is IFormattable formattable && m.Groups[2].Success
                    ? formattable.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }
    }
}
