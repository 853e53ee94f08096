// Stand-in for UnityEngine.Object: base of engine objects; names, instance ids, Unity's null semantics, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_LastInstanceId;

        int m_InstanceId = --s_LastInstanceId;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DontDestroyOnLoad;

        public string name { get => GetName(); set => SetName(value); }
        public HideFlags hideFlags { get; set; }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) { m_Name = value; }

        public int GetInstanceID() => m_InstanceId;

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other)
        {
            if (other is Object o)
                return Same(this, o);
            return other == null && !IsAlive(this);
        }

        static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        static bool Same(Object l, Object r)
        {
            var lNull = !IsAlive(l);
            var rNull = !IsAlive(r);
            if (lNull || rNull)
                return lNull && rNull;
            return ReferenceEquals(l, r);
        }

        public static bool operator ==(Object x, Object y) => Same(x, y);
        public static bool operator !=(Object x, Object y) => !Same(x, y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
                PlayerLoopStandIn.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets are destroyed as well, while
        /// Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
                obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c)
                target = c.gameObject;
            // Any live object is flagged here, even a child, while Unity honours DontDestroyOnLoad
            // only for root GameObjects and their components and warns otherwise.
            if (IsAlive(target))
                target.m_DontDestroyOnLoad = true;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");

            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) {
                var copy = original.CopyAsset();
                copy.m_InstanceId = --s_LastInstanceId;
                copy.m_Destroyed = false;
                copy.m_DontDestroyOnLoad = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = GameObject.CloneTree(go, map);
            root.name = go.name + "(Clone)";
            var tr = root.transform;
            if (parent != null)
                tr.SetParentQuiet(parent, worldSpace);
            if (position.HasValue)
                tr.position = position.Value;
            if (rotation.HasValue)
                tr.rotation = rotation.Value;
            if (root.activeInHierarchy)
                root.Activate();
            return map[original];
        }

        // A plain copy of an asset-like object (Material, ScriptableObject, ...); types with inner state override it.
        internal virtual Object CopyAsset() => (Object)MemberwiseClone();

        // ---- Find ----

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.s_All) {
                if (go.m_Destroyed || !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (var c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                        found.Add(c);
            }
            return found.ToArray();
        }
    }
}
