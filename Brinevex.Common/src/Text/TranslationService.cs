/*
 * Process-wide translation table keyed by element path and loaded from XML .lang files. Setting
 * Language clears the table and loads Lang/<language>.lang through LoadTranslation. That method
 * first loads FallbackLanguage's file from the same folder, then the requested file, so requested
 * entries overwrite fallback ones and keys missing from the requested file keep the fallback text.
 * GetTranslation returns the key itself when no entry exists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Brinevex.Common.Helpers;
using System.Linq;
using System.IO;

namespace Brinevex.Common.Text
{
    public class TranslationService
    {
		public static bool AllowEmptyValues { get; set; } = true;
		private static string _language = string.Empty;

		private static Dictionary<string, string> languageDictionary;

		private static void LoadTranslationInternal(string filename, bool isFallback)
		{
			// Load translations
			XElement translation = XDocument.Load(filename).Element("Language");

            if(!isFallback)
            {
                // Only the primary file's rtl attribute counts; a value that does not parse as a
                // boolean sets IsRightToLeft to false.
                string rtl = translation.Attribute("rtl")?.Value;
                
                if(!string.IsNullOrEmpty(rtl))
                {
                    bool b;
                    bool.TryParse(rtl, out b);

                    TranslationService.IsRightToLeft = b;
                }
            }

			// Each descendant of the Language root becomes a pair of its GetPath(".") key and its
			// Text attribute; elements without Text are dropped here.
			foreach (var item in translation.Descendants().Select(element => new KeyValuePair<string, string>(element.GetPath("."), element.Attribute("Text")?.Value)).Where(x => x.Value != null).ToList())
			{
				if (string.IsNullOrEmpty(item.Value) && !AllowEmptyValues)
				{
					continue;
				}

				// The two characters backslash and n in a Text value become a real line break.
				string value = item.Value?.Replace("\\n", Environment.NewLine);

				if (HasValue(item.Key))
				{
					// Overwrite existing string, since it's fallback language
					LanguageDictionary[item.Key] = value;
				}
				else
				{
					LanguageDictionary.Add(item.Key, value);
				}
			}
		}

		#region Public properties
		public static string Language
        {
            get
            {
                return _language;
            }
            set
            {
                // Setting the same or an empty name does nothing; a missing file leaves the table
                // empty, so every lookup returns its key.
                if (_language != value &&
                    !string.IsNullOrEmpty(value))
                {
                    _language = value;

                    LanguageDictionary.Clear();
                    TranslationService.IsRightToLeft = false;

					// Check if file exists
					string filename = Path.Combine("Lang", string.Format("{0}.lang", _language));

					if (!File.Exists(filename))
					{
						return;
					}

					LoadTranslation(filename);
                }
            }
        }

		public static string FallbackLanguage { get; set; }

        public static bool IsRightToLeft { get; private set; }

		public static Dictionary<string, string> LanguageDictionary
		{
			get
			{
				if (languageDictionary == null)
				{
					languageDictionary = new Dictionary<string, string>();
				}

				return languageDictionary;
			}
		} 
		#endregion

		#region Public methods
		public static string GetTranslation(string key)
        {
            try
            {
                return LanguageDictionary.ContainsKey(key) ? LanguageDictionary[key] : key;
            }
            catch
            {
                return key;
            }
        }

        public static bool HasValue(string key)
        {
            return LanguageDictionary.ContainsKey(key);
        }

		public static void LoadTranslation(string filename)
		{
			// The comparison with Language skips the fallback when it is the active language.
			if (!string.IsNullOrEmpty(FallbackLanguage) && FallbackLanguage != Language)
			{
				FileInfo file = new FileInfo(filename);

				// Check if current language is same as fallback language
				if (file.Name != FallbackLanguage + ".lang")
				{
					if (File.Exists(Path.Combine(file.DirectoryName, FallbackLanguage + ".lang")))
					{
						LoadTranslationInternal(Path.Combine(file.DirectoryName, FallbackLanguage + ".lang"), true);
					}
				}
			}

			// Load language
			if (File.Exists(filename))
			{
				LoadTranslationInternal(filename, false);
			}
		}

		public static void Clear()
		{
			LanguageDictionary.Clear();
		}
		#endregion
	}
}
