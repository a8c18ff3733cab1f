// Stand-in for the Unity engine (UnityEngine): camera, screen, renderers, colliders and the animator. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1024;

        public static int height { get; private set; } = 768;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main
        {
            // Tags are not checked: the first enabled camera on an active object is returned,
            // whereas Unity's Camera.main is the first enabled camera tagged MainCamera.
            get
            {
                foreach (GameObject gameObject in GameObject._scene)
                {
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (!(camera is null) && camera.enabled && gameObject.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>
        /// An unrotated orthographic mapping is assumed, with z added to the camera's z; Unity also
        /// accounts for camera rotation and perspective projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 camera = transform.position;
            return new Vector3(
                camera.x + (position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                camera.y + (position.y / Screen.height - 0.5f) * 2f * orthographicSize,
                camera.z + position.z);
        }
    }

    // A unit mesh: bounds are centred on the transform with its world scale as size.
    public class Renderer : Component
    {
        public bool enabled = true;
        private Material _material;

        public Material material
        {
            get { return _material ?? (_material = new Material()); }
        }

        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Animator : Behaviour
    {
        [Serializable]
        private class Rule
        {
            public string state;
            public (string parameter, bool value)[] when;
        }

        [SerializeField] private List<Rule> _rules = new List<Rule>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly HashSet<string> _triggers = new HashSet<string>();
        private string _state;

        // Host API, not Unity: the controller is engine art, so whoever builds the object gives it as rules.
        // Once a frame the first rule whose conditions all hold becomes the current state.
        public void AddState(string stateName, params (string parameter, bool value)[] when)
        {
            _rules.Add(new Rule { state = stateName, when = when });
        }

        public void SetBool(string name, bool value)
        {
            _bools[name] = value;
        }

        public bool GetBool(string name) => _triggers.Contains(name) || (_bools.TryGetValue(name, out bool value) && value);

        public void SetTrigger(string name)
        {
            _triggers.Add(name);
        }

        /// <summary>
        /// The layer index is ignored.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(_state ?? (_rules.Count > 0 ? _rules[0].state : null));
        }

        internal void Evaluate()
        {
            foreach (Rule rule in _rules)
            {
                if (Array.TrueForAll(rule.when, condition => GetBool(condition.parameter) == condition.value))
                {
                    _state = rule.state;
                    foreach ((string parameter, bool value) condition in rule.when)
                    {
                        _triggers.Remove(condition.parameter);
                    }
                    return;
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _state;

        internal AnimatorStateInfo(string state)
        {
            _state = state;
        }

        public bool IsName(string name) => _state != null && (name == _state || name == "Base Layer." + _state);
    }
}
