// Stand-in for the Unity engine (UnityEngine and sub-namespaces): logging, PlayerPrefs, analytics, audio, scenes,
// event system, assertions and attributes. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    // Values live in memory; Save writes <persistentDataPath>/PlayerPrefs.json, re-read when that folder changes.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _folder;

        private static Dictionary<string, object> Values
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (_values == null || folder != _folder)
                {
                    _folder = folder;
                    _values = new Dictionary<string, object>();
                    string file = Path.Combine(folder, "PlayerPrefs.json");
                    if (File.Exists(file))
                    {
                        foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
                        {
                            _values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : (object)pair.Value.GetString();
                        }
                    }
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Dictionary<string, object> values = Values;
            File.WriteAllText(Path.Combine(_folder, "PlayerPrefs.json"), JsonSerializer.Serialize(values));
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept; length, channels, frequency and stream are ignored, unlike Unity,
        /// which allocates a clip with that many samples and channels.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }

    public class AudioSource : Behaviour
    {
        public static readonly List<string> playedClips = new List<string>();

        /// <summary>
        /// Nothing is played: the clip name is recorded in playedClips and logged, whereas Unity
        /// creates a temporary object with an AudioSource at the position and plays the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            playedClips.Add(clip.name);
            Debug.Log("Audio: " + clip.name);
        }
    }

    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }

        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> sentEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();

        /// <summary>
        /// Nothing is sent anywhere: the event is recorded in sentEvents and logged, and the result
        /// is Ok every time, whereas Unity's result depends on the analytics service.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            sentEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in eventData ?? new Dictionary<string, object>())
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            Debug.Log("Analytics: " + customEventName + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private static int _activeIndex;

        public static Scene GetActiveScene() => new Scene(_activeIndex);

        // Every root object not kept by DontDestroyOnLoad goes at the frame's end, as with Destroy.
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject gameObject in GameObject._scene)
            {
                if (gameObject.transform.parent is null && !gameObject._keepOnLoad)
                {
                    Object.Destroy(gameObject);
                }
            }
            // Only the active index changes; no objects of the new scene are created, unlike
            // Unity, which loads and instantiates the scene's contents.
            _activeIndex = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (ReferenceEquals(current, this))
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    // Present so that `using UnityEngine.Assertions;` compiles; no assertions are stood in for.
    public static class Assert
    {
    }
}
