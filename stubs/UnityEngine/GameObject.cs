// Stand-in for the Unity engine (UnityEngine): GameObject, activation and the scene's object list. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Live scene objects in creation order; prefab assets are not in it.
        internal static readonly List<GameObject> _scene = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _keepOnLoad;
        private readonly Transform _transform;

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            _isAsset = asset;
            _transform = new Transform();
            Attach(_transform);
            if (!asset)
            {
                _scene.Add(this);
            }
        }

        public Transform transform => _transform;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (_transform._parent is null || _transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Refresh();
        }

        // Brings the messages of this hierarchy in line with its active state (Awake, OnEnable, OnDisable).
        internal void Refresh()
        {
            foreach (Component component in _components.ToArray())
            {
                if (component is MonoBehaviour behaviour && ReferenceEquals(behaviour._gameObject, this))
                {
                    behaviour.Sync();
                }
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.Refresh();
            }
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// DisallowMultipleComponent is not checked, so a second copy of such a component is
        /// attached, whereas Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Sync();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component component in _components)
            {
                if (component is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (Transform child in _transform._children)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in _components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Messages.Send(behaviour, methodName);
                }
            }
        }

        /// <summary>
        /// Only an exact name match is tried, unlike Unity's GameObject.Find, which also accepts a
        /// path such as a parent name, a slash and a child name.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject gameObject in _scene)
            {
                if (gameObject.name == name && gameObject.activeInHierarchy)
                {
                    return gameObject;
                }
            }
            return null;
        }

        internal void DestroyTree()
        {
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject gameObject in tree)
            {
                foreach (Component component in gameObject._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour._onEnabled)
                    {
                        behaviour._onEnabled = false;
                        Messages.Send(behaviour, "OnDisable");
                    }
                }
            }
            foreach (GameObject gameObject in tree)
            {
                foreach (Component component in gameObject._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour._awoken)
                    {
                        Messages.Send(behaviour, "OnDestroy");
                    }
                }
            }
            _transform.Link(null);
            foreach (GameObject gameObject in tree)
            {
                foreach (Component component in gameObject._components)
                {
                    component._dead = true;
                }
                gameObject._dead = true;
                _scene.Remove(gameObject);
            }
        }

        private void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in _transform._children)
            {
                child.gameObject.CollectTree(tree);
            }
        }
    }
}
