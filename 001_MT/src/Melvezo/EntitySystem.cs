/*
 * Static facade over GameSystem's TypeCatalog and Dispatcher for entity bookkeeping. Register adds
 * an entity's methods to the dispatcher and then the entity to the type catalog, and Unregister
 * undoes this in reverse order. Queries such as Count, IsExist, Get and snapshots go straight to
 * the catalog. Update passes iterate one type's container under an IsLiveIterating flag. The
 * Cleanup overloads drain containers by calling each entity's own Cleanup, with guards against
 * entities that do not leave their container.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;


namespace Melvezo
{
    public class EntitySystem
    {
        public static void Register(EntityBase e)
        {
            GameSystem.Dispatcher.RegisterMethods(e);
            GameSystem.TypeCatalog.Register(e);
        }

        public static void Unregister(EntityBase e)
        {
            // Reverse of Register, so the catalog entry goes before the dispatcher's methods are
            // dropped.
            GameSystem.TypeCatalog.Unregister(e);
            GameSystem.Dispatcher.UnregisterMethods(e);
        }


        public static int Count<T>() where T : class
        {
            return GameSystem.TypeCatalog.GetInstanceCount<T>();
        }
        
        public static int Count(Type t)
        {
            return GameSystem.TypeCatalog.GetInstanceCount(t);
        }
        
        public static bool IsExist<T>() where T : class
        {
            // True when the catalog reports at least one instance; a count of zero gives false.
            return 0 < GameSystem.TypeCatalog.GetInstanceCount<T>();
        }
        
        public static bool IsExist(Type t)
        {
            return 0 < GameSystem.TypeCatalog.GetInstanceCount(t);
        }
        
        public static T Get<T>() where T : class
        {
            return GameSystem.TypeCatalog.GetInstance<T>();
        }
        
        public static object Get(Type t)
        {
            return GameSystem.TypeCatalog.GetInstance(t);
        }

        public static List<T> GetSnapshotList<T>() where T : class
        {
            return GameSystem.TypeCatalog.GetSnapshotList<T>();
        }

        public static void GetSnapshotList<T>(List<T> list) where T : class
        {
            GameSystem.TypeCatalog.GetSnapshotList(list);
        }

        public static TypeCatalog.Enumerable<T> Enumerable<T>() where T : class
        {
            return GameSystem.TypeCatalog.GetEnumerable<T>();
        }

        public static ObjectContainer<T> GetContainer<T>() where T : class
        {
            return GameSystem.TypeCatalog.GetContainer<T>();
        }

        public static void Update<T>() where T : EntityBase
        {
            var ctr = GameSystem.TypeCatalog.GetContainer<T>();
            // An empty container returns before the flag is touched.
            if (ctr.Count == 0)
            {
                return;
            }

            // The flag is still true if an earlier pass did not reach its end, for example because
            // an entity's Update threw, or if Update<T> is re-entered from inside a pass. In
            // either case this call logs and skips the whole pass.
            if (ctr.IsLiveIterating)
            {
                Debug.LogError("EntitySystem.Update(): Last iteration terminated abnormally: " + typeof(T).FullName);
                return;
            }

            ctr.IsLiveIterating = true;
            foreach (var entity in ctr.LiveEnumeration())
            {
                entity.Update();
            }

            // RemoveAllMarked runs once, after every entity has been updated and before the flag
            // is cleared.
            ctr.RemoveAllMarked();
            ctr.IsLiveIterating = false;
        }

        /// <summary>
        /// Same pass as Update&lt;T&gt;, for types reached through IEntityUpdate instead of the
        /// EntityBase hierarchy.
        /// </summary>
        public static void UpdateInterface<T>() where T : class, IEntityUpdate
        {
            var ctr = GameSystem.TypeCatalog.GetContainer<T>();
            if (ctr.Count == 0)
            {
                return;
            }

            if (ctr.IsLiveIterating)
            {
                Debug.LogError("EntitySystem.Update(): Last iteration terminated abnormally: " + typeof(T).FullName);
                return;
            }

            ctr.IsLiveIterating = true;
            foreach (var entity in ctr.LiveEnumeration())
            {
                entity.Update();
            }

            ctr.RemoveAllMarked();
            ctr.IsLiveIterating = false;
        }

        public static void Cleanup(bool debug = false)
        {
            foreach (Type t in GameSystem.TypeCatalog.Types)
            {
                // Only concrete types deriving from EntityBase are drained. Interface types and
                // other catalog types are skipped, and because IsSubclassOf is false for
                // EntityBase itself, that type's own container is skipped too.
                if (t.IsInterface)
                {
                    continue;
                }

                if (!t.IsSubclassOf(typeof(EntityBase)))
                {
                    continue;
                }

                EntityBase prevEntity = null;
                var ctr = GameSystem.TypeCatalog.GetContainer(t);
                // Each entity's Cleanup is expected to take it out of the container; the loop
                // re-reads FirstValue each time instead of enumerating.
                while (0 < ctr.Count)
                {
                    EntityBase current = ctr.FirstValue as EntityBase;
                    if (debug)
                        Debug.LogError("EntitySystem.Cleanup(): Entity left: " + current.GetType());

                    // The same entity at the front twice in a row means its Cleanup did not remove
                    // it, so it is removed directly at index 0 to let the loop go on.
                    if (prevEntity == current)
                    {
                        Debug.LogError("EntitySystem.Cleanup(): Invalid Object: " + current.GetType().FullName);
                        ctr.RemoveNow(0);
                        continue;
                    }

                    current.Cleanup();
                    prevEntity = current;
                }
            }
        }

        public static void Cleanup<T>() where T : EntityBase
        {
            var ctr = GameSystem.TypeCatalog.GetContainer<T>();
            if (ctr.Count == 0)
            {
                return;
            }

            // Bounds the number of Cleanup calls at three times the starting count. With 4
            // entities the check 12 < loop first holds at loop 13, so the error is logged and
            // ClearNow empties the container, even if that 13th call emptied it already.
            int current = ctr.Count;
            int loop = 0;
            while (0 < ctr.Count)
            {
                // Entities are cleaned from the end of the container, not the front as in
                // Cleanup(bool).
                ctr.LastValue.Cleanup();
                ++loop;
                if (current * 3 < loop)
                {
                    Debug.LogError(String.Format("EntitySystem.Cleanup(): Maybe infinite loop or ghost happens. Entity is not decreasing. {0}", typeof(T).FullName));
                    ctr.ClearNow();
                    return;
                }
            }
        }
    }
}
