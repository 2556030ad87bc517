/*
 * Keeps two static string tables for localized text: a default table passed to Init, and a locale
 * table loaded through ResourceLoader for the system language. Init must run before any lookup,
 * since both tables start out null. Lookups try the locale table first and then the defaults. A
 * missing or empty entry comes back as !!!key!!! so it stands out on screen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.i18n
{
    public class TextResource
    {
        private static Dictionary<string, string> defaultSnippets;
        private static Dictionary<string, string> textSnippets;

        public static void Init(Dictionary<string,string> textDictionary)
        {
            defaultSnippets = textDictionary;
            textSnippets = new ResourceLoader().LoadTextResource(GetCurrentLocale());
        }

		/// <summary>
		/// Looks only in the default table; for a key "Title" with no entry it returns
		/// "!!!Title!!!".
		/// </summary>
		public static string GetDefaultString(string resourceName){
            string snippet;
			defaultSnippets.TryGetValue(resourceName, out snippet);
			return (!string.IsNullOrEmpty(snippet)) ? snippet : string.Format("!!!{0}!!!", resourceName);
		}

        public static string GetString(string resourceName)
        {
            string snippet;
            if (!textSnippets.TryGetValue(resourceName, out snippet))
                defaultSnippets.TryGetValue(resourceName, out snippet);
            return (!string.IsNullOrEmpty(snippet)) ? snippet : string.Format("!!!{0}!!!", resourceName);
        }

        public static string GetStringFormat(string resourceName, params object[] args){
			string snippet;
			if (!textSnippets.TryGetValue(resourceName, out snippet))
				defaultSnippets.TryGetValue(resourceName, out snippet);
			// Placeholders in the found text are filled from args; the missing-key marker is
			// returned without formatting.
			return (!string.IsNullOrEmpty(snippet)) ? string.Format(snippet, args) : string.Format("!!!{0}!!!", resourceName);
		}

        public static string GetCurrentLocale()
        {
            var systemLanguageToLocaleMap = new Dictionary<SystemLanguage, string>
            {
                {SystemLanguage.Swedish, "sv-se"},
                {SystemLanguage.English, "en-us"}
            };
            string langResult;
            // Any language other than the two mapped ones falls back to en-us.
            return systemLanguageToLocaleMap.TryGetValue(Application.systemLanguage, out langResult) ? langResult : "en-us";
        }
    }
}
