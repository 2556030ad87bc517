/*
 * Loads the JSON text asset at Resources path i18n/text.<languageCode> as a key-to-string map. If
 * no such asset exists, it returns an empty map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.i18n
{
    public class ResourceLoader
    {
        public Dictionary<string, string> LoadTextResource(string languageCode)
        {
            // /!\ Don't forget to update link.xml when changing this path name!!
            var path = "i18n/text." + languageCode;
            var text = Resources.Load(path) as TextAsset;
            return text == null ? new Dictionary<string, string>() : Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(text.text);
        }
    }
}
