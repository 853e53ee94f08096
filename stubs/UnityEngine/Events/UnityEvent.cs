// Stand-in for UnityEngine.Events.UnityEvent: a list of listeners that Invoke calls in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// RemoveListener drops only the first matching entry, so a listener added twice still runs
    /// once; Unity's RemoveListener removes every matching call.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }

        public void Invoke()
        {
            foreach (var l in listeners.ToArray())
                l();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (var l in listeners.ToArray())
                l(arg0);
        }
    }

    public class UnityEvent<T0, T1>
    {
        private readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var l in listeners.ToArray())
                l(arg0, arg1);
        }
    }
}
