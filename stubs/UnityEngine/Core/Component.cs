// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject; lookups go through its GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
                m_GameObject.name = value;
            else
                base.SetName(value);
        }

        public bool CompareTag(string tag) => m_GameObject.tag == tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        // ---- life cycle hooks the engine calls ----

        internal virtual void Activated() { }
        internal virtual void Deactivated() { }
        internal virtual void Destroyed() { }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            if (m_GameObject == null) {
                m_Destroyed = true;
                return;
            }
            if (this is Transform) {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (m_GameObject.activeInHierarchy)
                Deactivated();
            Destroyed();
            m_Destroyed = true;
            m_GameObject.RemoveComponent(this);
        }

        // ---- Instantiate support: a new instance with the fields of this one that Unity copies ----

        static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopyFields(Type type)
        {
            if (s_CopyFields.TryGetValue(type, out var fields))
                return fields;
            // a script's serialized fields (public and not [NonSerialized], or [SerializeField]); the others keep their
            // initializers. The stand-in's engine types keep their native serialized state in any field: all of theirs.
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (t.Assembly == typeof(Component).Assembly || !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        list.Add(f);
            return s_CopyFields[type] = list.ToArray();
        }

        internal Component CloneComponent()
        {
            var copy = (Component)Activator.CreateInstance(GetType(), true);
            // Field values are copied by reference, so a nested serializable object is shared by
            // the original and the clone, and a public field of a type Unity cannot serialize,
            // such as a Dictionary, is carried over; Unity deep-copies the former and leaves the
            // latter to its initializer.
            foreach (var f in CopyFields(GetType()))
                f.SetValue(copy, f.GetValue(this));
            if (this is Behaviour b)
                ((Behaviour)copy).m_Enabled = b.m_Enabled;
            copy.hideFlags = hideFlags;
            return copy;
        }

        // Points references to objects of the cloned tree at their clones; lists and arrays are copied.
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            // Only direct fields and the elements of arrays and List<T> are remapped, so a
            // reference held inside a nested serializable object still points into the original
            // tree, whereas Unity remaps it too.
            foreach (var f in CopyFields(GetType())) {
                var value = f.GetValue(this);
                if (value is Object o) {
                    if (map.TryGetValue(o, out var mapped))
                        f.SetValue(this, mapped);
                } else if (value is Array array && !(value is string)) {
                    var copy = (Array)array.Clone();
                    for (var i = 0; i < copy.Length; ++i)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m))
                            copy.SetValue(m, i);
                    f.SetValue(this, copy);
                } else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                    var copy = (IList)Activator.CreateInstance(value.GetType(), list);
                    for (var i = 0; i < copy.Count; ++i)
                        if (copy[i] is Object e && map.TryGetValue(e, out var m))
                            copy[i] = m;
                    f.SetValue(this, copy);
                }
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                EnabledChanged();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal virtual void EnabledChanged() { }
    }
}
