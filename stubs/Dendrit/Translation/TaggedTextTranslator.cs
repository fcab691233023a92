// Stand-in for the company library (Dendrit.Translation.Generic): translation of tagged texts.
// A tag is written {{Key}}. The texts of a culture are read from "<baseName>.<culture>.xml",
// <Translations><Text Key="...">text</Text></Translations>, trying the preferred culture, its
// language, then the default culture and its language. The translated text is XML-escaped, as
// the translated files are XML.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Dendrit.Translation.Generic
{
    public class TaggedTextTranslator
    {
        private static readonly Regex Tag = new Regex(@"\{\{([^{}]+)\}\}");
        private readonly List<Dictionary<string, string>> _tables;
        private readonly bool _missingKeyResultOnlyWarning;

        public TaggedTextTranslator(string baseName, bool missingKeyResultOnlyWarning, CultureInfo preferredCulture, CultureInfo defaultCulture)
        {
            _missingKeyResultOnlyWarning = missingKeyResultOnlyWarning;
            _tables = new[] { preferredCulture?.Name, preferredCulture?.TwoLetterISOLanguageName, defaultCulture?.Name, defaultCulture?.TwoLetterISOLanguageName }
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .Select(c => $"{baseName}.{c}.xml")
                .Where(File.Exists)
                .Select(f => XDocument.Load(f).Root.Elements("Text").ToDictionary(t => (string)t.Attribute("Key"), t => t.Value))
                .ToList();
        }

        /// <summary>Reads the file and replaces each tag by its text.</summary>
        public Stream LoadAndTranslate(string fileName)
        {
            var translated = Translate(File.ReadAllText(fileName));
            return new MemoryStream(Encoding.UTF8.GetBytes(translated));
        }

        public string Translate(string text) => Tag.Replace(text, m => SecurityElement.Escape(Lookup(m.Groups[1].Value)));

        private string Lookup(string key)
        {
            foreach (var table in _tables)
            {
                if (table.TryGetValue(key, out var value))
                {
                    return value;
                }
            }

            if (!_missingKeyResultOnlyWarning)
            {
                throw new KeyNotFoundException($"No translation for '{key}'.");
            }

            Trace.TraceWarning($"No translation for '{key}'.");
            return key;
        }
    }
}
