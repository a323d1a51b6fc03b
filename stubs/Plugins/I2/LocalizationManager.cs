// Stand-in replacement for I2 Localization: the terms and their translations come from the term file
// shipped with the game, Resources/I2Languages.txt, loaded through the engine's Resources. Lines are
// tab-separated; empty lines and lines that start with "//" are notes. The first other line names the
// languages ("Term", then "English (en)", "Korean (ko)"...), each further line is a term and its text
// in each language; "\n" in a text is a line break. A term that is not found translates to itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSource
    {
        internal readonly List<string> mLanguages = new List<string>();
        internal readonly List<string> mLanguageCodes = new List<string>();
        readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        public LanguageSource(string text)
        {
            foreach (string raw in (text ?? "").Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("//")) continue;
                string[] cells = line.Split('\t');
                if (mLanguages.Count == 0)
                {
                    for (int i = 1; i < cells.Length; i++)
                    {
                        int open = cells[i].IndexOf(" (", StringComparison.Ordinal);
                        mLanguages.Add(open < 0 ? cells[i].Trim() : cells[i].Substring(0, open));
                        mLanguageCodes.Add(open < 0 ? "" : cells[i].Substring(open + 2).TrimEnd(')'));
                    }
                    continue;
                }
                var texts = new string[mLanguages.Count];
                for (int i = 0; i < texts.Length; i++) texts[i] = i + 1 < cells.Length ? cells[i + 1].Replace("\\n", "\n") : "";
                terms[cells[0]] = texts;
            }
        }

        public bool TryGetTranslation(string term, string language, out string translation)
        {
            int index = mLanguages.IndexOf(language);
            translation = null;
            if (term == null || index < 0 || !terms.TryGetValue(term, out string[] texts)) return false;
            translation = texts[index];
            return true;
        }

        // The import from a Google spreadsheet is an outside service: nothing is imported, and the
        // empty result reports no change.
        public string Import_Google(bool ForceUpdate) => string.Empty;
    }

    public static class LocalizationManager
    {
        static List<LanguageSource> sources;
        static string language;

        public static List<LanguageSource> Sources
        {
            get
            {
                if (sources == null)
                {
                    var file = Resources.Load("I2Languages") as TextAsset;
                    sources = new List<LanguageSource> { new LanguageSource(file != null ? file.text : null) };
                }
                return sources;
            }
        }

        // The language chosen, at first the system's if the terms have it, else the first one.
        public static string CurrentLanguage
        {
            get
            {
                if (language == null)
                {
                    List<string> languages = Sources[0].mLanguages;
                    string system = Application.systemLanguage.ToString();
                    language = languages.Contains(system) ? system : languages.Count > 0 ? languages[0] : "";
                }
                return language;
            }
            set { if (Sources.Exists(s => s.mLanguages.Contains(value))) language = value; }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                int index = Sources[0].mLanguages.IndexOf(CurrentLanguage);
                return index < 0 ? "" : Sources[0].mLanguageCodes[index];
            }
            set
            {
                int index = Sources[0].mLanguageCodes.IndexOf(value);
                if (index >= 0) CurrentLanguage = Sources[0].mLanguages[index];
            }
        }

        public static bool TryGetTermTranslation(string Term, out string Translation)
        {
            foreach (LanguageSource source in Sources)
                if (source.TryGetTranslation(Term, CurrentLanguage, out Translation)) return true;
            Translation = null;
            return false;
        }

        public static string GetTermTranslation(string Term) => TryGetTermTranslation(Term, out string text) ? text : Term;

        // The flag asks I2 to fix right-to-left text; the term file has no such language.
        public static string GetTermTranslation(string Term, bool FixForRTL) => GetTermTranslation(Term);
    }
}
