// Stand-in for I2 Localization's I2.Loc.LocalizationManager: terms and languages read from the game's
// localization source Resources/I2Languages.csv (column "Key", then one column per language).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static List<string> languages;
        private static Dictionary<string, string[]> terms;
        private static string currentLanguage;
        internal static readonly List<Localize> LiveLocalizes = new List<Localize>();

        static LocalizationManager()
        {
            Engine.Resetting += () =>
            {
                languages = null;
                terms = null;
                currentLanguage = null;
                LiveLocalizes.Clear();
            };
        }

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return currentLanguage;
            }
            set
            {
                Load();
                if (!HasLanguage(value) || value == currentLanguage)
                {
                    return;
                }
                currentLanguage = value;
                PlayerPrefs.SetString("CurrentLanguage", value);
                foreach (var localize in LiveLocalizes.ToArray())
                {
                    if (localize != null)
                    {
                        localize.OnLocalize(true);
                    }
                }
            }
        }

        public static List<string> GetAllLanguages()
        {
            Load();
            return new List<string>(languages);
        }

        public static bool HasLanguage(string language)
        {
            Load();
            return !string.IsNullOrEmpty(language) && languages.Contains(language);
        }

        /// <summary>
        /// FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers and allowLocalizedParameters have no
        /// effect in this stub, while I2 uses the RTL flags to reorder right-to-left text for
        /// display.
        /// </summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters,
                localParametersRoot, overrideLanguage, allowLocalizedParameters);
        }

        // The term's text in the language (current one unless overridden); the first language's text
        // when that cell is empty; null for an unknown term.
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            Load();
            string[] row;
            if (Term == null || !terms.TryGetValue(Term, out row))
            {
                return null;
            }
            int index = languages.IndexOf(overrideLanguage ?? currentLanguage);
            string text = index >= 0 ? row[index] : string.Empty;
            if (text.Length == 0)
            {
                text = row[0];
            }
            return applyParameters ? ApplyParameters(text, localParametersRoot) : text;
        }

        // Fills each {[Name]} from the LocalizationParamsManager on root; unknown names stay as they are.
        internal static string ApplyParameters(string text, GameObject root)
        {
            // Only a manager on this one object fills the placeholders here, while I2 also applies
            // its globally registered parameter sources.
            var manager = root != null ? root.GetComponent<LocalizationParamsManager>() : null;
            if (manager == null)
            {
                return text;
            }
            foreach (var pair in manager.Parameters)
            {
                text = text.Replace("{[" + pair.Key + "]}", pair.Value);
            }
            return text;
        }

        /// <summary>
        /// Terms come once from the CSV beside the program, unlike I2, which reads its language
        /// source assets, so a later edit to the file is not seen until Engine.Resetting clears the
        /// terms.
        /// </summary>
        private static void Load()
        {
            if (terms != null)
            {
                return;
            }
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.csv");
            var rows = ParseCsv(File.ReadAllText(path));
            var header = rows[0];
            var newLanguages = header.GetRange(1, header.Count - 1);
            var newTerms = new Dictionary<string, string[]>();
            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row[0].Length == 0)
                {
                    continue;
                }
                var texts = new string[newLanguages.Count];
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = i + 1 < row.Count ? row[i + 1] : string.Empty;
                }
                newTerms[row[0]] = texts;
            }
            languages = newLanguages;
            terms = newTerms;
            // The language chosen last is kept on the device; the first one until then.
            currentLanguage = PlayerPrefs.GetString("CurrentLanguage", languages[0]);
            if (!HasLanguage(currentLanguage))
            {
                currentLanguage = languages[0];
            }
        }

        // RFC 4180 style: fields in double quotes may hold commas, line breaks and doubled quotes.
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
