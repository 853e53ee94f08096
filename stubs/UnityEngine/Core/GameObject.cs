// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, with active state and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Transform()) { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
                AddComponent(type);
        }

        GameObject(string name, Transform transform)
        {
            this.name = name;
            m_Transform = transform;
            Attach(transform);
            s_All.Add(this);
        }

        public Transform transform => m_Transform;
        /// <summary>
        /// Any layer number is accepted here, while Unity logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws a UnityException when
        /// the tag is not defined in its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        // ---- active state ----

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // On a destroyed object this stub returns silently, while Unity throws a
            // MissingReferenceException.
            if (m_ActiveSelf == value || m_Destroyed)
                return;
            var parent = m_Transform.m_Parent;
            var parentActive = parent == null || parent.m_GameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (!parentActive)
                return;
            if (value)
                Activate();
            else
                Deactivate();
        }

        // This object just became active in the hierarchy: Awake/OnEnable its components, then its children's.
        internal void Activate()
        {
            foreach (var c in PlayerLoopStandIn.InExecutionOrder(m_Components)) {
                if (!activeInHierarchy)
                    return;
                if (!c.m_Destroyed)
                    c.Activated();
            }
            foreach (var child in m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && activeInHierarchy)
                    child.m_GameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (var c in m_Components.ToArray())
                if (!c.m_Destroyed)
                    c.Deactivated();
            foreach (var child in m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf)
                    child.m_GameObject.Deactivate();
        }

        // ---- components ----

        void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // On a destroyed object this stub returns null, while Unity throws a
            // MissingReferenceException.
            if (m_Destroyed)
                return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == typeof(RectTransform) ? MakeRectTransform() : null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType)) {
                Debug.LogError("Cannot add component of type '" + componentType.Name + "' to '" + name + "': it is abstract or not a component.");
                return null;
            }
            // Only the first type named by each RequireComponent is added here, while Unity adds
            // every type, up to three, that the attribute names.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null) {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy)
                c.Activated();
            return c;
        }

        RectTransform MakeRectTransform()
        {
            if (m_Transform is RectTransform rt)
                return rt;
            rt = new RectTransform();
            rt.TakeOver(m_Transform);
            m_Components[m_Components.IndexOf(m_Transform)] = rt;
            rt.m_GameObject = this;
            m_Transform.m_Destroyed = true;
            m_Transform = rt;
            return rt;
        }

        internal void RemoveComponent(Component c) { m_Components.Remove(c); }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (c is T t)
                    results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c))
                    list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return null;
            var c = GetComponent(type);
            if (c != null)
                return c;
            foreach (var child in m_Transform.m_Children) {
                c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (var c in m_Components)
                if (c is T t)
                    results.Add(t);
            foreach (var child in m_Transform.m_Children)
                child.m_GameObject.CollectInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent) {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy)
                    continue;
                var c = t.m_GameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        // ---- messages ----

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            if (!Messages.SendTo(this, methodName) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            var rooted = name.StartsWith("/");
            foreach (var go in s_All) {
                if (go.m_Destroyed || go.name != path[path.Length - 1] || !go.activeInHierarchy)
                    continue;
                var t = go.m_Transform;
                var ok = true;
                for (var i = path.Length - 2; i >= (rooted ? 1 : 0) && ok; --i) {
                    t = t.m_Parent;
                    ok = t != null && t.name == path[i];
                }
                if (ok && (!rooted || t.m_Parent == null))
                    return go;
            }
            return null;
        }

        // ---- destroy ----

        internal override void DestroyNow()
        {
            if (m_Destroyed)
                return;
            var tree = m_Transform.GetComponentsInChildren<Transform>(true);
            if (activeInHierarchy)
                foreach (var t in tree)
                    if (t.m_GameObject.activeInHierarchy)
                        foreach (var c in t.m_GameObject.m_Components.ToArray())
                            c.Deactivated();
            foreach (var t in tree) {
                var go = t.m_GameObject;
                foreach (var c in go.m_Components.ToArray()) {
                    c.Destroyed();
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
                s_All.Remove(go);
            }
            m_Transform.DetachFromParent();
        }

        // ---- Instantiate support ----

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var root = CloneNode(source, null, map);
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform))
                    c.RemapReferences(map);
            return root;
        }

        static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.m_Transform.CloneTransform());
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            map[source.m_Transform] = go.m_Transform;
            if (parent != null) {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            foreach (var c in source.m_Components) {
                if (c is Transform)
                    continue;
                var copy = c.CloneComponent();
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.m_Transform.m_Children)
                CloneNode(child.m_GameObject, go.m_Transform, map);
            return go;
        }
    }
}
