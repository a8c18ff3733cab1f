// Stand-in for the Unity engine (UnityEngine): the Object base, instantiation and destruction. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool _dead;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        /// <summary>
        /// Equals compares references only, so a destroyed object never equals null here, while
        /// Unity's Equals follows the same destroyed-means-null rule as ==.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        private static bool IsNull(Object obj)
        {
            return obj is null || obj._dead;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            Component component = original as Component;
            GameObject source = component is null ? original as GameObject : component.gameObject;
            // Only a GameObject or a Component can be copied in this stub; Unity's Instantiate
            // also copies other objects such as a ScriptableObject or a Material, where this
            // throws.
            if (!source)
            {
                throw new ArgumentException("The Object you want to instantiate is null or not a GameObject/Component.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, typeof(Component));
                }
            }
            copy.transform.localPosition = source.transform.position;
            copy.Refresh();
            return component is null ? copy : map[component];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false);
            copy._activeSelf = source._activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (!(parent is null))
            {
                copy.transform.Link(parent);
            }
            foreach (Component component in source._components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var fresh = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(fresh);
                map[component] = fresh;
            }
            foreach (Transform child in source.transform._children)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        // Unity's serialization rule: public fields and [SerializeField] ones, minus [NonSerialized] and readonly.
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type stopAt)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = source.GetType(); type != null && type != stopAt; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is null)
            {
                return null;
            }
            Object obj = value as Object;
            if (!(obj is null))
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsSZArray)
            {
                var source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), map), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, typeof(object));
                return copy;
            }
            return value;
        }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                EngineLoop._pendingDestroy.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._dead)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyTree();
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.SendDisableAndDestroy();
                }
                component.gameObject._components.Remove(component);
                component._dead = true;
            }
            else if (obj is ScriptableObject scriptable)
            {
                Messages.Send(scriptable, "OnDisable");
                Messages.Send(scriptable, "OnDestroy");
                ScriptableObject._live.Remove(scriptable);
                scriptable._dead = true;
            }
        }

        /// <summary>
        /// The cast throws when given a Component, while Unity accepts a component and keeps its
        /// GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).transform.Root.gameObject._keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in GameObject._scene)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in gameObject._components)
                {
                    if (component is T found)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
