/*
 * Pools message handlers and picks the handler class from the delegate's shape. For each delegate
 * type, GetHandlerTypeInfo builds and caches which generic handler type to instantiate. Spawn
 * takes that type from the pool and calls Setup with the delegate and descriptor, returning null
 * when no handler type applies or Setup fails. The pool also hands out handler lists and arbitrary
 * objects.
 */
namespace Melvezo {
    using System.Collections.Generic;
    using System.Diagnostics;

    #region HandlerPool
    public class HandlerPool {
        private class HandlerTypeInfo {
            public GeneralDelegate.Info DgInfo;
            public System.Type ThreadedHandler;
            public System.Type ProperHandler;
        }

        private Pool pool = new Pool();
        private Dictionary<System.Type, HandlerTypeInfo> handlerTypeInfos = new Dictionary<System.Type, HandlerTypeInfo>();

        public HandlerPool() {
        }

        public HandlerBase Spawn<T>(System.Delegate dg, HandlerDesc desc) where T : MessageCore {
            var info = this.GetHandlerTypeInfo(dg.GetType(), typeof(T));

            HandlerBase handler = null;
            // The Thread scheme uses the threaded handler type; any other scheme uses the proper
            // handler, and yields null when there is none.
            if (desc.Scheme == ChoreScheme.Thread) {
                handler = pool.Spawn(info.ThreadedHandler) as HandlerBase;
            } else if(info.ProperHandler != null) {
                handler = pool.Spawn(info.ProperHandler) as HandlerBase;
            }

            if (handler == null)
                return null;

            if (!handler.Setup(dg, desc))
                return null;

            return handler;
        }

        public void Despawn(HandlerBase h) {
            h.Cleanup();
            this.pool.Despawn(h);
        }

        public List<HandlerBase> SpawnList() {
            return this.pool.Spawn<List<HandlerBase>>();
        }

        public void Despawn(List<HandlerBase> list) {
            this.pool.Despawn(list);
        }

        public T SpawnGeneric<T>() where T : class, new() {
            return this.pool.Spawn<T>();
        }

        public void DespawnGeneric(object obj) {
            this.pool.Despawn(obj);
        }

        [Conditional("SUF_DEBUG")]
        void DebugCheckDelegateType(System.Type effType, GeneralDelegate.Info info) {
            if (info.ArgCount != 1)
                throw new System.Exception("Handler argument count should be 1");

            // binary file에서 생성한 자료형문제가 있어서 AssignableFrom 혹은 IsInstanceOf 으로 성급하게 단정하지 않는다
            if (!info.ArgTypes[0].IsAssignableFrom(effType))
                throw new System.Exception(string.Format("Handler argument({0}) is not compatible to {1}: ", info.ArgTypes[0].GetCodableName(), effType.GetCodableName()));
        }

        HandlerTypeInfo GetHandlerTypeInfo(System.Type dgType, System.Type effType) {

            // Results are cached per delegate type, so reflection and MakeGenericType run only on
            // first use.
            var info = handlerTypeInfos.GetOrDefault(dgType);
            if (info == null) {
                var dgInfo = GeneralDelegate.GetInfo(dgType);
                var argType = dgInfo.ArgTypes[0];

                info = new HandlerTypeInfo();
                info.DgInfo = dgInfo;
                // Example: Action<M> maps to ThreadedHandler<M> plus RegularHandler<M>,
                // Func<M,bool> to ChainHandler<M>, and Func<M,IEnumerator> to ChoreHandler<M>. Any
                // other return type leaves both handler types null.
                if (dgInfo.IsAction) {
                    info.ThreadedHandler = typeof(ThreadedHandler<>).MakeGenericType(argType);
                    info.ProperHandler = typeof(RegularHandler<>).MakeGenericType(argType);
                } else if (dgInfo.RetType == typeof(bool)) {
                    info.ProperHandler = typeof(ChainHandler<>).MakeGenericType(argType);
                } else if (dgInfo.RetType == typeof(System.Collections.IEnumerator)) {
                    info.ProperHandler = typeof(ChoreHandler<>).MakeGenericType(argType);
                }

                handlerTypeInfos.Add(dgType, info);
            }

            return info;
        }
    }
    #endregion
}
