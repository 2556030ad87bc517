// Stands in for the game engine: scenes and the application, resources and prefab views, player prefs, device info, web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>The running application: scenes, platform facts, data folder, quit.</summary>
    public static class Application
    {
        internal static string level = "";

        /// <summary>
        /// Always false in this stub, even where Unity would report true when running inside its
        /// editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return false; } }
        /// <summary>
        /// Fixed at Android whatever the host machine is, unlike Unity, which reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Always reports a local network connection, whereas Unity reflects the device's current
        /// connectivity, including having none.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        /// <summary>
        /// Fixed at English, while Unity returns the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static int targetFrameRate { get; set; }
        public static string loadedLevelName { get { return level; } }
        public static int loadedLevel { get { return Array.IndexOf(EngineHost.levels, level); } }

        /// <summary>The host's data folder; by default a folder under the temp dir.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (EngineHost.dataFolder == null)
                {
                    // With no folder set by the host, this falls back to a game-data folder under
                    // the temp directory, where Unity uses a per-application folder chosen by the
                    // platform.
                    EngineHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-data"));
                }
                return EngineHost.dataFolder;
            }
        }

        /// <summary>
        /// Does nothing here, while in Unity it calls a JavaScript function on the web page hosting
        /// the player.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
        }

        /// <summary>Switches at the end of the frame.</summary>
        public static void LoadLevel(string name) { EngineHost.pendingLevel = name; }

        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(EngineHost.levels[index]); }

        /// <summary>Switches a frame later, or once allowSceneActivation is true again.</summary>
        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineHost.pendingOp = new AsyncOperation { level = levelName, frame = EngineHost.frame };
        }

        /// <summary>Sends OnApplicationQuit to all objects and stops the host loop.</summary>
        public static void Quit()
        {
            EngineHost.Broadcast("OnApplicationQuit");
            EngineHost.quit = true;
        }
    }

    /// <summary>A scene load in progress.</summary>
    public sealed class AsyncOperation
    {
        internal string level;
        internal int frame;

        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    /// <summary>Loads files under EngineHost.ResourcesFolder by path without extension, case-insensitive; null when missing.</summary>
    public static class Resources
    {
        static Dictionary<string, string> files;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static void Clear()
        {
            files = null;
            cache.Clear();
        }

        public static Object Load(string path)
        {
            string key = path.Replace('\\', '/').Trim('/').ToLowerInvariant();
            Object asset;
            if (cache.TryGetValue(key, out asset) && asset)
            {
                return asset;
            }
            if (files == null)
            {
                files = new Dictionary<string, string>();
                if (Directory.Exists(EngineHost.ResourcesFolder))
                {
                    foreach (string f in Directory.EnumerateFiles(EngineHost.ResourcesFolder, "*", SearchOption.AllDirectories))
                    {
                        string rel = Path.GetRelativePath(EngineHost.ResourcesFolder, f).Replace('\\', '/');
                        string k = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                        if (!files.ContainsKey(k) || f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
                        {
                            files[k] = f;
                        }
                    }
                }
            }
            string file;
            if (!files.TryGetValue(key, out file))
            {
                return null;
            }
            asset = LoadFile(file);
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(file);
                cache[key] = asset;
            }
            return asset;
        }

        /// <summary>The extension gives the type; art is a blank placeholder.</summary>
        static Object LoadFile(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab":
                    return Prefab(JObject.Parse(File.ReadAllText(file)));
                case ".json":
                case ".xml":
                case ".txt":
                case ".bytes":
                    return new TextAsset(File.ReadAllBytes(file));
                case ".png":
                case ".jpg":
                case ".tga":
                case ".psd":
                    // Images come back as blank 2×2 textures, and materials, audio, fonts and
                    // animator controllers as empty objects, none read from the file, unlike
                    // Unity, which imports their content.
                    return new Texture2D(2, 2);
                case ".mat":
                    return new Material();
                case ".wav":
                case ".mp3":
                case ".ogg":
                    return new AudioClip();
                case ".ttf":
                case ".fontsettings":
                    return new Font();
                case ".controller":
                    return new RuntimeAnimatorController();
                default:
                    return null;
            }
        }

        /// <summary>Builds a resource game object (not in the scene, gets no messages) from its JSON view.</summary>
        static GameObject Prefab(JObject json)
        {
            List<KeyValuePair<object, JObject>> fields = new List<KeyValuePair<object, JObject>>();
            GameObject root;
            EngineHost.buildingAsset = true;
            try
            {
                root = Node(json, null, fields);
            }
            finally
            {
                EngineHost.buildingAsset = false;
            }
            foreach (KeyValuePair<object, JObject> f in fields)
            {
                Fill(f.Key, f.Value, root);
            }
            return root;
        }

        static GameObject Node(JObject n, Transform parent, List<KeyValuePair<object, JObject>> fields)
        {
            GameObject g = new GameObject((string)n["name"] ?? "GameObject");
            g.tag = (string)n["tag"] ?? g.tag;
            g.layer = (int?)n["layer"] ?? 0;
            g.active = (bool?)n["active"] ?? true;
            g.transform.Attach(parent);
            g.transform.localPosition = n["position"] == null ? Vector3.zero : (Vector3)Convert(n["position"], typeof(Vector3), null);
            g.transform.localRotation = n["rotation"] == null ? Quaternion.identity : Quaternion.Euler((Vector3)Convert(n["rotation"], typeof(Vector3), null));
            g.transform.localScale = n["scale"] == null ? Vector3.one : (Vector3)Convert(n["scale"], typeof(Vector3), null);
            foreach (JObject c in n["components"] ?? new JArray())
            {
                Type t = EngineHost.FindType((string)c["type"]);
                if (t == null)
                {
                    Debug.LogError("Prefab " + g.name + ": no component type " + c["type"]);
                    continue;
                }
                Component added = t == typeof(Transform) ? g.transform : g.Add(t, false);
                if (c["fields"] is JObject f)
                {
                    fields.Add(new KeyValuePair<object, JObject>(added, f));
                }
            }
            foreach (JObject child in n["children"] ?? new JArray())
            {
                Node(child, g.transform, fields);
            }
            return g;
        }

        /// <summary>Sets fields or properties by name from JSON values.</summary>
        static void Fill(object target, JObject values, GameObject root)
        {
            foreach (JProperty p in values.Properties())
            {
                System.Reflection.FieldInfo f = null;
                for (Type t = target.GetType(); t != null && f == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                }
                System.Reflection.PropertyInfo prop = f == null ? target.GetType().GetProperty(p.Name) : null;
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType, root));
                }
                else if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                }
                else
                {
                    Debug.LogError("Prefab " + root.name + ": " + target.GetType().Name + " has no field " + p.Name);
                }
            }
        }

        /// <summary>A JSON value as the given type: {"ref": path} inside the prefab, {"prefab": path} another resource, arrays, lists, vectors, colours, enums by name, plain classes.</summary>
        static object Convert(JToken v, Type type, GameObject root)
        {
            JObject o = v as JObject;
            if (v.Type == JTokenType.Null)
            {
                return null;
            }
            if (o != null && o["ref"] != null)
            {
                string path = (string)o["ref"];
                Transform t = path == "" ? root.transform : root.transform.Find(path);
                return t == null ? null : type.IsInstanceOfType(t.gameObject) ? t.gameObject : t.gameObject.GetComponent(type);
            }
            if (o != null && o["prefab"] != null)
            {
                Object asset = Load((string)o["prefab"]);
                return asset is GameObject g && !type.IsInstanceOfType(g) ? g.GetComponent(type) : asset;
            }
            if (v is JArray a && (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color)))
            {
                float[] n = a.ToObject<float[]>();
                Func<int, float, float> at = (i, d) => i < n.Length ? n[i] : d;
                return type == typeof(Vector2) ? new Vector2(at(0, 0), at(1, 0))
                    : type == typeof(Vector3) ? new Vector3(at(0, 0), at(1, 0), at(2, 0))
                    : type == typeof(Vector4) ? (object)new Vector4(at(0, 0), at(1, 0), at(2, 0), at(3, 0))
                    : new Color(at(0, 0), at(1, 0), at(2, 0), at(3, 1));
            }
            if (type.IsArray)
            {
                Array arr = Array.CreateInstance(type.GetElementType(), ((JArray)v).Count);
                for (int i = 0; i < arr.Length; i++)
                {
                    arr.SetValue(Convert(v[i], type.GetElementType(), root), i);
                }
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JToken x in v)
                {
                    list.Add(Convert(x, type.GetGenericArguments()[0], root));
                }
                return list;
            }
            if (type.IsEnum)
            {
                return v.Type == JTokenType.String ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, (long)v);
            }
            if (o != null && type.IsClass && !typeof(Object).IsAssignableFrom(type) && type != typeof(object))
            {
                object inst = Activator.CreateInstance(type, true);
                Fill(inst, o, root);
                return inst;
            }
            return v.ToObject(type);
        }
    }

    /// <summary>A text or bytes resource.</summary>
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public byte[] bytes { get { return data; } }
        public string text { get { return new StreamReader(new MemoryStream(data), Encoding.UTF8).ReadToEnd(); } }
        public override string ToString() { return text; }
    }

    /// <summary>Key-value settings kept in PlayerPrefs.json in the data folder, written on each change.</summary>
    public static class PlayerPrefs
    {
        static JObject prefs;

        static JObject Prefs
        {
            get
            {
                if (prefs == null)
                {
                    // Kept as a JSON file in the data folder rather than in the platform store
                    // Unity uses, such as the registry on Windows.
                    string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                    prefs = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                }
                return prefs;
            }
        }

        internal static void Reload() { prefs = null; }
        public static bool HasKey(string key) { return Prefs[key] != null; }
        public static int GetInt(string key, int defaultValue) { JToken t = Prefs[key]; return t != null && t.Type == JTokenType.Integer ? (int)t : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { JToken t = Prefs[key]; return t != null && t.Type == JTokenType.String ? (string)t : defaultValue; }

        public static void SetInt(string key, int value)
        {
            // Writes the whole file on every set, while Unity keeps changes in memory until Save
            // or application quit.
            Prefs[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Prefs.RemoveAll();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Prefs.ToString());
        }
    }

    /// <summary>Device facts; the unique id is a GUID kept in the data folder.</summary>
    public static class SystemInfo
    {
        internal static string id;

        /// <summary>
        /// A fixed string instead of the real model name Unity reports.
        /// </summary>
        public static string deviceModel { get { return "Stand-in device"; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, "device-id.txt");
                    if (!File.Exists(file))
                    {
                        // A random GUID made once and stored in the data folder, where Unity
                        // derives the identifier from the device.
                        File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    }
                    id = File.ReadAllText(file).Trim();
                }
                return id;
            }
        }
    }

    /// <summary>A bundle of assets; a name holder here.</summary>
    public class AssetBundle : Object
    {
    }

    /// <summary>An HTTP GET run on a worker thread.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        byte[] data;
        volatile bool done;

        public WWW(string url)
        {
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r = await http.GetAsync(url);
                    data = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode)
                    {
                        error = (int)r.StatusCode + " " + r.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                done = true;
            });
        }

        internal bool isDone { get { return done; } }
        public string error { get; private set; }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
        /// <summary>
        /// Once done without error this gives a new blank 2×2 texture on each call and never
        /// decodes the downloaded bytes, unlike Unity.
        /// </summary>
        public Texture2D texture { get { return done && error == null ? new Texture2D(2, 2) : null; } }
    }

    /// <summary>Form fields for a web post; kept, not sent.</summary>
    public class WWWForm
    {
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public void AddField(string fieldName, string value) { fields[fieldName] = value; }
        /// <summary>
        /// The fileName argument is dropped, while Unity sends it with the bytes as a file upload.
        /// </summary>
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { fields[fieldName] = contents; }
    }
}
