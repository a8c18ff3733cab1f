// Stand-in for the Unity engine (UnityEngine): Application, Resources, text/texture assets and the prefab text form. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        IPhonePlayer,
        Android
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    // Unity's paths are read-only; the setter of persistentDataPath is the stand-in's way for a host or test to choose it.
    public static class Application
    {
        public static readonly List<string> openedUrls = new List<string>();
        private static string _persistentDataPath;
        private static bool _persistentCreated;

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = _persistentDataPath ?? Path.Combine(Path.GetTempPath(), "CrossPromotionData");
                if (!_persistentCreated)
                {
                    Directory.CreateDirectory(path);
                    _persistentCreated = true;
                }
                return path;
            }
            set
            {
                _persistentDataPath = value;
                _persistentCreated = false;
            }
        }

        /// <summary>
        /// Settable and Android until set, whereas Unity's platform is read-only and reports where
        /// the player actually runs.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        /// <summary>
        /// Always reports a local-network connection; Unity's value follows the device.
        /// </summary>
        public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Nothing is opened: the URL is only added to openedUrls and logged, whereas Unity hands
        /// it to the system.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class Resources
    {
        private static readonly string[] _extensions = { ".json", ".xml", ".png", ".prefab", ".asset" };
        private static readonly Dictionary<(string, Type), Object> _cache = new Dictionary<(string, Type), Object>();
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter(), new PathConverterFactory() }
        };

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (_cache.TryGetValue((path, type), out Object cached) && cached)
            {
                return cached;
            }
            // Only the Resources folder under dataPath is searched, unlike Unity, which searches
            // every Resources folder; the extensions are tried in order and the first file that
            // yields the requested type wins, so Load<Texture2D>("ui/logo") with logo.json and
            // logo.png skips the JSON, which only gives a TextAsset, and loads the PNG.
            string basePath = Path.Combine(Application.dataPath, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
            foreach (string extension in _extensions)
            {
                string file = basePath + extension;
                Object asset = File.Exists(file) ? LoadFile(file, extension, type) : null;
                if (!(asset is null))
                {
                    _cache[(path, type)] = asset;
                    return asset;
                }
            }
            return null;
        }

        internal static void ClearCache() => _cache.Clear();

        private static Object LoadFile(string file, string extension, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (extension)
            {
                case ".png":
                    var texture = new Texture2D(0, 0) { name = name };
                    // A texture load here reads only the width from a PNG header and decodes no
                    // pixels; Unity's LoadImage decodes PNG and JPG, so a JPG file loads in Unity
                    // but gives null here.
                    return type.IsAssignableFrom(typeof(Texture2D)) && texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
                case ".prefab":
                    List<GameObject> roots = type.IsAssignableFrom(typeof(GameObject)) ? PrefabText.ParseRoots(File.ReadAllText(file)) : null;
                    return roots != null && roots.Count > 0 ? roots[0] : null;
                case ".asset":
                    return typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract ? LoadScriptable(File.ReadAllText(file), type, name) : null;
                default:
                    return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) { name = name } : null;
            }
        }

        private static ScriptableObject LoadScriptable(string json, Type type, string name)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = name;
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                // Only public fields are filled from the JSON, while Unity also restores private
                // fields marked SerializeField.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (document.RootElement.TryGetProperty(field.Name, out JsonElement value))
                    {
                        field.SetValue(asset, value.Deserialize(field.FieldType, _json));
                    }
                }
            }
            asset.Register();
            return asset;
        }

        // A field holding a UnityEngine.Object is written in .asset JSON as a Resources path.
        private sealed class PathConverterFactory : JsonConverterFactory
        {
            public override bool CanConvert(Type typeToConvert) => typeof(Object).IsAssignableFrom(typeToConvert);

            public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
            {
                return (JsonConverter)Activator.CreateInstance(typeof(PathConverter<>).MakeGenericType(typeToConvert));
            }
        }

        private sealed class PathConverter<T> : JsonConverter<T> where T : Object
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return Load(reader.GetString(), typeToConvert) as T;
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.name);
            }
        }
    }

    // Prefab text form: one line per object, "root/child/grandchild: ComponentType, ComponentType".
    internal static class PrefabText
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static List<GameObject> ParseRoots(string text)
        {
            var roots = new List<GameObject>();
            var objects = new Dictionary<string, GameObject>();
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                int colon = line.IndexOf(':');
                GameObject gameObject = GetObject((colon < 0 ? line : line.Substring(0, colon)).Trim(), objects, roots);
                string[] typeNames = colon < 0 ? new string[0] : line.Substring(colon + 1).Split(',');
                foreach (string typeName in typeNames)
                {
                    if (typeName.Trim().Length == 0)
                    {
                        continue;
                    }
                    Type type = FindComponentType(typeName.Trim());
                    if (type == null)
                    {
                        Debug.LogWarning("Prefab text: unknown component type '" + typeName.Trim() + "'");
                    }
                    else if (type != typeof(Transform))
                    {
                        gameObject.AddComponent(type);
                    }
                }
            }
            return roots;
        }

        private static GameObject GetObject(string path, Dictionary<string, GameObject> objects, List<GameObject> roots)
        {
            if (objects.TryGetValue(path, out GameObject gameObject))
            {
                return gameObject;
            }
            int slash = path.LastIndexOf('/');
            gameObject = new GameObject(path.Substring(slash + 1), true);
            if (slash < 0)
            {
                roots.Add(gameObject);
            }
            else
            {
                gameObject.transform.Link(GetObject(path.Substring(0, slash), objects, roots).transform);
            }
            objects[path] = gameObject;
            return gameObject;
        }

        private static Type FindComponentType(string name)
        {
            if (_types.TryGetValue(name, out Type found))
            {
                return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && (type.Name == name || type.FullName == name) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        _types[name] = type;
                        return type;
                    }
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] bytes => _bytes;

        public string text
        {
            get
            {
                int bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, bom, _bytes.Length - bom);
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D _black;

        public Texture2D(int width, int height)
        {
            // The height argument is discarded and there is no height property here.
            this.width = width;
        }

        public static Texture2D blackTexture => _black ?? (_black = new Texture2D(4, 4));

        // PNG only: signature, then the IHDR chunk with big-endian width and height.
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[i] != signature[i])
                {
                    return false;
                }
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            return true;
        }
    }
}
