/*
 * Converts a delegate to another delegate type of the same signature, and combines or removes
 * delegates given as plain objects.
 */
using System;

namespace Melvezo
{
    /// Delegates between types of the same signature (e.g. a lambda's Action to an event's own delegate type).
    public static class DelegateEx
    {
        public static object Convert(Type delegateType, object dg)
        {
            var d = dg as Delegate;
            // Null or non-delegate input gives null; a delegate already of the requested type
            // comes back as is.
            if (d == null || delegateType.IsInstanceOfType(d))
                return d;

            Delegate result = null;
            // Each entry of a multicast delegate is rebuilt on the new type with the same target
            // and method, then recombined. A two-handler Action therefore becomes a two-handler
            // delegate of delegateType.
            foreach (var each in d.GetInvocationList())
                result = Delegate.Combine(result, Delegate.CreateDelegate(delegateType, each.Target, each.Method));
            return result;
        }

        public static T Convert<T>(object dg)
        {
            return (T)Convert(typeof(T), dg);
        }

        public static object Combine(object a, object b)
        {
            return Delegate.Combine((Delegate)a, (Delegate)b);
        }

        public static object Remove(object source, object value)
        {
            return Delegate.Remove((Delegate)source, (Delegate)value);
        }
    }
}
