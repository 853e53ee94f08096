// Part of the UnityEngine stand-in (no Unity counterpart): the frame driver the host calls in place of Unity's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoopStandIn
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameStart;
        static bool s_InEndOfFrame;

        // Set by Application.Quit(); the host stops running frames and calls Shutdown().
        public static bool QuitRequested { get; internal set; }

        internal static float RealTime => (float)s_Clock.Elapsed.TotalSeconds;

        // Unity's Script Execution Order setting: lower runs first (default 0).
        public static void SetExecutionOrder(Type type, int order)
        {
            s_Order[type] = order;
            var sorted = s_Behaviours.OrderBy(b => OrderOf(b.GetType())).ToList();
            s_Behaviours.Clear();
            s_Behaviours.AddRange(sorted);
        }

        static int OrderOf(Type type) => s_Order.TryGetValue(type, out var order) ? order : 0;

        // A copy of the components, stably sorted by execution order (Awake/OnEnable order when an object wakes).
        internal static List<Component> InExecutionOrder(List<Component> components)
        {
            return components.OrderBy(c => OrderOf(c.GetType())).ToList();
        }

        internal static void Register(MonoBehaviour b)
        {
            var order = OrderOf(b.GetType());
            var i = s_Behaviours.Count;
            while (i > 0 && OrderOf(s_Behaviours[i - 1].GetType()) > order)
                --i;
            s_Behaviours.Insert(i, b);
        }

        // ---- the frame ----

        public static void RunFrame()
        {
            var capture = Time.captureDeltaTime;
            if (capture <= 0f) {
                // A targetFrameRate of zero or less caps frames at 60 per second here, while in
                // Unity -1 leaves the rate to the platform default.
                var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                var wait = s_LastFrameStart + 1.0 / rate - s_Clock.Elapsed.TotalSeconds;
                if (wait > 0 && Time.frameCount > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            var now = s_Clock.Elapsed.TotalSeconds;
            var unscaled = capture > 0f ? capture : Time.frameCount == 0 ? 0.02f : Math.Min((float)(now - s_LastFrameStart), Time.maximumDeltaTime);
            s_LastFrameStart = now;
            Time.BeginFrame(unscaled);

            var behaviours = s_Behaviours.ToArray();
            if (Time.frameCount == 1) {
                Broadcast(behaviours, m => m.OnApplicationFocus, true);
                Broadcast(behaviours, m => m.OnApplicationPause, false);
            }

            foreach (var b in behaviours)
                if (b.m_Live && !b.m_Started && !b.m_Destroyed) {
                    b.m_Started = true;
                    if (Messages.Call(b, b.m_Messages.Start) is IEnumerator routine && b.m_GameObject.activeInHierarchy)
                        StartCoroutine(b, routine, null);
                }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
                Time.BeginFixedStep();
                Run(s_Behaviours.ToArray(), m => m.FixedUpdate);
                Time.EndFixedStep();
            }

            Run(s_Behaviours.ToArray(), m => m.Update);
            ResumeCoroutines(UpdateReady);
            Run(s_Behaviours.ToArray(), m => m.LateUpdate);

            s_InEndOfFrame = true;
            ResumeCoroutines(co => co.m_Wait is WaitForEndOfFrame && Time.frameCount >= co.m_ResumeAt);
            s_InEndOfFrame = false;

            DestroyDue();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // What Unity does when the player quits: OnApplicationQuit, then every object is destroyed; PlayerPrefs are saved.
        public static void Shutdown()
        {
            Broadcast(s_Behaviours.ToArray(), m => m.OnApplicationQuit, null);
            foreach (var go in GameObject.s_All.ToArray())
                if (go.transform.m_Parent == null)
                    Object.DestroyImmediate(go);
            PlayerPrefs.Save();
        }

        static void Run(MonoBehaviour[] behaviours, Func<Messages, MethodInfo> message)
        {
            foreach (var b in behaviours)
                if (b.m_Live && b.m_Started && !b.m_Destroyed)
                    Messages.Call(b, message(b.m_Messages));
        }

        static void Broadcast(MonoBehaviour[] behaviours, Func<Messages, MethodInfo> message, object arg)
        {
            foreach (var b in behaviours)
                if (b.m_Awoken && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                    Messages.Call(b, message(b.m_Messages), arg);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyDue()
        {
            if (s_PendingDestroy.Count == 0)
                return;
            var due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
            s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due)
                if (p.Key)
                    p.Key.DestroyNow();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine waiter)
        {
            var co = new Coroutine(owner, routine) { m_Waiter = waiter };
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            try {
                if (!co.m_Routine.MoveNext()) {
                    Finish(co);
                    return;
                }
            } catch (Exception e) {
                Debug.LogException(e, co.m_Owner);
                Finish(co);
                return;
            }
            if (co.m_Done)
                return;
            var wait = co.m_Routine.Current;
            co.m_Wait = wait;
            co.m_YieldFrame = Time.frameCount;
            co.m_Nested = null;
            co.m_ResumeAt = 0f;
            switch (wait) {
                case WaitForEndOfFrame _:
                    co.m_ResumeAt = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                    break;
                case Coroutine other:
                    co.m_Nested = other;
                    break;
                case IEnumerator nested:
                    co.m_Nested = StartCoroutine(co.m_Owner, nested, co);
                    break;
            }
        }

        static bool UpdateReady(Coroutine co)
        {
            if (co.m_YieldFrame >= Time.frameCount)
                return false;
            switch (co.m_Wait) {
                case WaitForEndOfFrame _: return false;
                case AsyncOperation op: return op.isDone;
                default: return co.m_Nested == null || co.m_Nested.m_Done;
            }
        }

        static void ResumeCoroutines(Predicate<Coroutine> ready)
        {
            foreach (var co in s_Coroutines.ToArray()) {
                if (co.m_Done)
                    continue;
                if (co.m_Owner != null && (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy))
                    Finish(co);
                else if (ready(co))
                    Step(co);
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            if (co.m_Nested != null && co.m_Nested.m_Waiter == co)
                Finish(co.m_Nested);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_Coroutines)
                if (co.m_Owner == (object)owner && !co.m_Done)
                    Finish(co);
        }
    }
}
