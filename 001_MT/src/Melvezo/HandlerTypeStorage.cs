/*
 * Static lookup from message type to handler delegate types. Prepare<T> records Action<T>,
 * Func<T,bool> and Func<T,IEnumerator> for message type T, and each getter returns the recorded
 * type, or the default for a type never prepared.
 */
namespace Melvezo {
    using System;
    using System.Collections.Generic;
	using System.Collections;

    #region HandlerTypeStorage
    public class HandlerTypeStorage {
        static Dictionary<Type, Type> handlerMap = new Dictionary<Type, Type>();
        static Dictionary<Type, Type> chainHandlerMap = new Dictionary<Type, Type>();
        static Dictionary<Type, Type> choreHandlerMap = new Dictionary<Type, Type>();

        public static void Prepare<T>() {
            // Indexer assignment overwrites, so calling Prepare<T> again just stores identical
            // entries.
            handlerMap[typeof(T)] = typeof(Action<T>);
			chainHandlerMap[typeof (T)] = typeof (Func<T, bool>);
			choreHandlerMap[typeof (T)] = typeof (Func<T, IEnumerator>);
        }

        public static Type GetHandlerType(Type messageType) {
            return handlerMap.GetOrDefault(messageType);
        }

        public static Type GetChainHandlerType(Type messageType) {
            return chainHandlerMap.GetOrDefault(messageType);
        }

        public static Type GetChoreHandlerType(Type messageType) {
            return choreHandlerMap.GetOrDefault(messageType);
        }
    }
    #endregion
}
