// Stand-in for I2 Localization (I2.Loc): term tables per language, CSV import, current language.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
        Merge
    }

    public sealed class LanguageSource
    {
        internal readonly List<string> LanguageNames = new List<string>();
        internal readonly List<string> LanguageCodes = new List<string>();
        // term -> language name -> translation
        internal readonly Dictionary<string, Dictionary<string, string>> Terms = new Dictionary<string, Dictionary<string, string>>();

        internal void AddLanguage(string name, string code)
        {
            if (!LanguageNames.Contains(name))
            {
                LanguageNames.Add(name);
                LanguageCodes.Add(code);
            }
        }

        /// <summary>
        /// Imports a table whose header is Key, then optional Type and Desc columns, then one
        /// column per language ("English" or "English [en]"). Terms go under category/ when one
        /// is given. Returns an error text, or an empty string on success.
        /// </summary>
        public string Import_CSV(string category, string csvString, eSpreadsheetUpdateMode updateMode, char separator)
        {
            List<string[]> rows;
            try
            {
                rows = LocalizationReader.ReadCSV(csvString, separator);
            }
            catch (MalformedLineException e)
            {
                return "Bad Spreadsheet Format: " + e.Message;
            }
            if (rows.Count == 0 || rows[0].Length < 2 || !rows[0][0].Trim().Equals("Key", StringComparison.OrdinalIgnoreCase))
            {
                return "Bad Spreadsheet Format: the first column must be Key";
            }
            string[] header = rows[0];
            int first = 1;
            while (first < header.Length && (header[first].Trim() == "Type" || header[first].Trim() == "Desc"))
            {
                first++;
            }
            string[] languages = new string[header.Length];
            for (int c = first; c < header.Length; c++)
            {
                string name = header[c].Trim();
                string code = null;
                int open = name.LastIndexOf('[');
                if (open > 0 && name.EndsWith("]"))
                {
                    code = name.Substring(open + 1, name.Length - open - 2).Trim();
                    name = name.Substring(0, open).Trim();
                }
                languages[c] = name;
                AddLanguage(name, code ?? LocalizationManager.CodeForName(name));
            }
            for (int r = 1; r < rows.Count; r++)
            {
                string[] row = rows[r];
                string key = row[0].Trim();
                if (key.Length == 0)
                {
                    continue;
                }
                string term = string.IsNullOrEmpty(category) ? key : category + "/" + key;
                if (!Terms.TryGetValue(term, out Dictionary<string, string> translations))
                {
                    Terms[term] = translations = new Dictionary<string, string>();
                }
                for (int c = first; c < header.Length && c < row.Length; c++)
                {
                    if (row[c].Length > 0)
                    {
                        translations[languages[c]] = row[c];
                    }
                }
            }
            return string.Empty;
        }
    }

    public static class LocalizationManager
    {
        public static readonly List<LanguageSource> Sources = new List<LanguageSource> { CreateDefaultSource() };

        /// <summary>
        /// Setting this only stores the name. In I2 Localization, setting it also switches the
        /// active language and relocalizes the objects on screen.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "English";

        public static string CurrentLanguageCode
        {
            get
            {
                foreach (LanguageSource source in Sources)
                {
                    int index = source.LanguageNames.IndexOf(CurrentLanguage);
                    if (index >= 0)
                    {
                        return source.LanguageCodes[index];
                    }
                }
                return CodeForName(CurrentLanguage);
            }
        }

        public static List<string> GetAllLanguages()
        {
            List<string> languages = new List<string>();
            foreach (LanguageSource source in Sources)
            {
                foreach (string name in source.LanguageNames)
                {
                    if (!languages.Contains(name))
                    {
                        languages.Add(name);
                    }
                }
            }
            return languages;
        }

        /// <summary>With allowDiscartingRegion, "English (Canada)" matches "English".</summary>
        public static bool HasLanguage(string language, bool allowDiscartingRegion = true, bool initialize = true)
        {
            foreach (string name in GetAllLanguages())
            {
                if (name == language || (allowDiscartingRegion && WithoutRegion(name) == WithoutRegion(language)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>False when the term is unknown or has no text in the current language.</summary>
        public static bool TryGetTermTranslation(string term, out string translation, bool fixForRTL = true)
        {
            translation = null;
            if (term == null)
            {
                return false;
            }
            foreach (LanguageSource source in Sources)
            {
                if (source.Terms.TryGetValue(term, out Dictionary<string, string> translations)
                    && translations.TryGetValue(CurrentLanguage, out translation))
                {
                    return true;
                }
            }
            return false;
        }

        internal static string CodeForName(string name)
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (culture.EnglishName == name)
                {
                    return culture.TwoLetterISOLanguageName;
                }
            }
            return string.Empty;
        }

        private static string WithoutRegion(string name)
        {
            int open = name?.IndexOf(" (") ?? -1;
            return open > 0 ? name.Substring(0, open) : name;
        }

        private static LanguageSource CreateDefaultSource()
        {
            LanguageSource source = new LanguageSource();
            source.AddLanguage("English", "en");
            return source;
        }
    }

    public static class LocalizationReader
    {
        public static string ReadCSVfile(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>Splits CSV text into rows; quoted fields may hold separators, quotes ("") and line breaks.</summary>
        internal static List<string[]> ReadCSV(string text, char separator)
        {
            List<string[]> rows = new List<string[]>();
            using TextFieldParser parser = new TextFieldParser(new StringReader(text)) { HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false };
            parser.SetDelimiters(separator.ToString());
            while (!parser.EndOfData)
            {
                rows.Add(parser.ReadFields());
            }
            return rows;
        }
    }
}
