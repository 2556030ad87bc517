/*
 * Loads level JSON from Unity Resources. Read takes a GZip-compressed TextAsset from JSON/zip,
 * decompresses it and decodes the bytes as UTF-16. ReadMapSettings returns the text of
 * JSON/MapSettings. The write and delete methods only log an error and write nothing.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Ionic.Zlib;

using System.Text;

namespace LevelSerializer {
    public class LevelIO {
        public static string jsonLocation = "/Scenes/JSON/";
        public static string jsonZipLocation = "/Resources/JSON/zip/";
        public static string jsonMapSettingsLocation = "/Resources/JSON/";
        public static bool useZip = true;

        public static void Write (string text, string levelName) {
            Debug.LogError("WARNING! You can only do IO-operations on Unity Standalone!");
        }

        public static string Read (string levelName) {
            var jsonReference = Resources.Load (@"JSON/zip/" + levelName) as TextAsset;

            if (jsonReference == null)
            {
                // A missing resource yields null, which the level loader uses to fall back to the
                // level name without a variant.
                return null;
            }

            var compressedJson = jsonReference.bytes;
            var uncompressJson = GZipStream.UncompressBuffer(compressedJson);
            UnicodeEncoding enc = new UnicodeEncoding();

            return enc.GetString(uncompressJson);
        }

        public static string ReadMapSettings()
		{
            var mapSettings = Resources.Load(@"JSON/MapSettings") as TextAsset;
			return mapSettings.text;
		}

		public static void WriteMapSettings(JObject mapSettings, int levelIndex)
		{
			Debug.LogError("WARNING! You can only do IO-operations on Unity Standalone!");
		}

		public static void DeleteMapSettings(int levelIndex)
		{
			Debug.LogError("WARNING! You can only do IO-operations on Unity Standalone!");
		}

    }
}
