// Stand-in for the Unity engine (UnityEngine): components, behaviours, scriptable objects and messages. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name
        {
            get { return _gameObject.name; }
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
    }

    // Rotation is not kept (only identity is set): world = parent.position + Scale(parent.lossyScale, local).
    public class Transform : Component
    {
        [SerializeField] private Vector3 _localPosition;
        [SerializeField] private Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Quaternion localRotation
        {
            set { }
        }

        public Vector3 position
        {
            get { return _parent is null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }

        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        internal Transform Root => _parent is null ? this : _parent.Root;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public Vector3 TransformPoint(Vector3 position) => this.position + Vector3.Scale(lossyScale, position);

        public Vector3 InverseTransformPoint(Vector3 position) => Divide(position - this.position, lossyScale);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            Link(parent ? parent : null);
            if (worldPositionStays)
            {
                position = worldPosition;
                _localScale = _parent is null ? worldScale : Divide(worldScale, _parent.lossyScale);
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                gameObject.Refresh();
            }
        }

        internal void Link(Transform parent)
        {
            if (!(_parent is null))
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
            if (!(parent is null))
            {
                parent._children.Add(this);
            }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    behaviour.Sync();
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _onEnabled;
        internal bool _started;
        private bool _startQueued;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in EngineLoop._coroutines)
            {
                if (ReferenceEquals(coroutine._owner, this))
                {
                    coroutine._done = true;
                }
            }
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

        // Runs Awake/OnEnable/OnDisable as the object's active state and the enabled flag require.
        internal void Sync()
        {
            if (_dead)
            {
                return;
            }
            GameObject owner = gameObject;
            if (!_awoken && !owner._isAsset && owner.activeInHierarchy)
            {
                _awoken = true;
                Messages.Send(this, "Awake");
            }
            bool active = !owner._isAsset && owner.activeInHierarchy;
            if (active && enabled && !_onEnabled)
            {
                _onEnabled = true;
                Messages.Send(this, "OnEnable");
                if (!_started && !_startQueued)
                {
                    _startQueued = true;
                    EngineLoop._pendingStart.Add(this);
                }
            }
            else if ((!active || !enabled) && _onEnabled)
            {
                _onEnabled = false;
                Messages.Send(this, "OnDisable");
            }
            if (!active)
            {
                StopAllCoroutines();
            }
        }

        internal void SendDisableAndDestroy()
        {
            if (_onEnabled)
            {
                _onEnabled = false;
                Messages.Send(this, "OnDisable");
            }
            if (_awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
        }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> _live = new List<ScriptableObject>();

        internal void Register()
        {
            _live.Add(this);
            // Sends only OnEnable, whereas Unity calls a ScriptableObject's Awake when it is
            // created, before OnEnable.
            Messages.Send(this, "OnEnable");
        }
    }

    // Engine messages: parameterless methods found by name, any visibility, most derived first.
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name)
        {
            var key = (type, name);
            if (!_cache.TryGetValue(key, out MethodInfo found))
            {
                for (Type current = type; current != null && found == null; current = current.BaseType)
                {
                    foreach (MethodInfo method in current.GetMethods(Flags))
                    {
                        if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length == 0)
                        {
                            found = method;
                            break;
                        }
                    }
                }
                _cache[key] = found;
            }
            return found;
        }

        internal static object Send(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (Exception e)
            {
                LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
                return null;
            }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }
}
