/*
 * Passes each closed generic type built on message type T (handlers, predicates, coroutine
 * functions, HandlerGroup) to Reify, which only returns its Type.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    public partial class AotCompile
    {
        public AotCompile()
        {
        }

        public static void UsingMessage<T>() where T : MessageCore
        {
            Reify<Action<T>>();
            Reify<Func<T, bool>>();
            Reify<Func<T, System.Collections.IEnumerator>>();
            Reify<HandlerGroup<T>>();
        }
    }
}
