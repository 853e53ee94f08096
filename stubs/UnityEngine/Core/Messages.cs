// Part of the UnityEngine stand-in (no Unity counterpart): finds and calls Unity's message methods (Awake, Update, ...) by name, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Tables = new Dictionary<Type, Messages>();

        readonly Type m_Type;
        readonly Dictionary<string, MethodInfo> m_ByName = new Dictionary<string, MethodInfo>();

        public readonly MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        public readonly MethodInfo OnApplicationPause, OnApplicationFocus, OnApplicationQuit;

        Messages(Type type)
        {
            m_Type = type;
            Awake = Get("Awake");
            OnEnable = Get("OnEnable");
            Start = Get("Start");
            Update = Get("Update");
            LateUpdate = Get("LateUpdate");
            FixedUpdate = Get("FixedUpdate");
            OnDisable = Get("OnDisable");
            OnDestroy = Get("OnDestroy");
            OnApplicationPause = Get("OnApplicationPause");
            OnApplicationFocus = Get("OnApplicationFocus");
            OnApplicationQuit = Get("OnApplicationQuit");
        }

        public static Messages For(Type type)
        {
            if (!s_Tables.TryGetValue(type, out var table))
                s_Tables[type] = table = new Messages(type);
            return table;
        }

        public MethodInfo Get(string name)
        {
            if (!m_ByName.TryGetValue(name, out var method))
                m_ByName[name] = method = Find(m_Type, name);
            return method;
        }

        // The most derived instance method of that name taking at most one argument, private ones too.
        public static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType) {
                MethodInfo best = null;
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && (best == null || m.GetParameters().Length < best.GetParameters().Length))
                        best = m;
                if (best != null)
                    return best;
            }
            return null;
        }

        public static object Call(object target, MethodInfo method, object arg = null)
        {
            if (method == null)
                return null;
            try {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { arg }, null);
            } catch (Exception e) {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        // SendMessage: calls the method on every MonoBehaviour of the object; true if one had it.
        public static bool SendTo(GameObject go, string name)
        {
            var received = false;
            foreach (var c in go.m_Components.ToArray()) {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
                    continue;
                var method = For(mb.GetType()).Get(name);
                if (method == null)
                    continue;
                received = true;
                Call(mb, method);
            }
            return received;
        }

        // Engine notifications (OnTransformParentChanged, ...): only to awake behaviours of active objects.
        public static void Notify(GameObject go, string name)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    Call(mb, mb.m_Messages.Get(name));
        }
    }
}
