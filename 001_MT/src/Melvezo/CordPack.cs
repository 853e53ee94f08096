/*
 * Keeps a thread-safe registry of Cords, keyed by managed thread id and, for named Cords, by name,
 * with one lock guarding both dictionaries. Cord.Run registers, while Main's teardown and Abort
 * unregister. The id-based DispatchTo, RequestTo and ReplyTo helpers resolve Cords through TryGet.
 * Cleanup posts a StopCall to every registered Cord, waits a fixed time and, when asked, aborts
 * those still registered.
 */
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace Melvezo
{
    public class CordPack
    {
        const int DEFAULT_STOP_WAIT_MS = 100;

        object lockObj = new object();
        Dictionary<int, Cord> idToCord = new Dictionary<int, Cord>();
        Dictionary<string, Cord> nameToCord = new Dictionary<string, Cord>();

        public bool IsInitialized { get; private set; }

        public bool Initialize()
        {
            if (IsInitialized)
            {
                return true;
            }

            // Runs once; a later Initialize returns true without repeating it.
            ExecutionContextEx.SuppressFlow();
            IsInitialized = true;
            return true;
        }

        public void Cleanup(int stopWaitTime = DEFAULT_STOP_WAIT_MS, bool forceAbort = false)
        {
            if (!IsInitialized)
            {
                return;
            }

            var count = 0;
            lock (lockObj)
            {
                // Counted under the lock, so with no Cords the method returns before the sleep.
                count = idToCord.Count;
                foreach (var pair in idToCord)
                {
                    var cord = pair.Value;
                    cord.Queue.EnqueueDispatch(null, null, new Cord.StopCall());
                }
            }

            if (count == 0)
            {
                return;
            }

            // A fixed wait with no check. Cords that stop in time unregister themselves from their
            // own threads; without forceAbort, any that have not stopped stay registered.
            Thread.Sleep(stopWaitTime);

            if (forceAbort)
            {
                lock (lockObj)
                {
                    foreach (var pair in idToCord)
                    {
                        var cord = pair.Value;
                        cord.Abort();
                    }

                    idToCord.Clear();
                    nameToCord.Clear();
                }
            }

            IsInitialized = false;
        }

        public bool Register(Cord cord)
        {
            lock (lockObj)
            {
                var name = cord.Name;
                // Null or empty names skip the name map entirely. A duplicate name is rejected
                // before anything is added, so neither dictionary changes.
                if (!name.IsNullOrEmpty() && nameToCord.GetOrDefault(name) != null)
                {
                    UnityEngine.Debug.LogError("CordPack.Register(): Name already exist. " + name);
                    return false;
                }

                idToCord.Add(cord.Id, cord);

                if (!name.IsNullOrEmpty())
                {
                    nameToCord.Add(name, cord);
                }
            }

            return true;
        }

        public bool Unregister(Cord cord)
        {
            lock (lockObj)
            {
                lock (lockObj)
                {
                    if (!idToCord.Remove(cord.Id))
                    {
                        UnityEngine.Debug.LogError("CordPack.Unregister(): No such Cord: " + cord.Id + " / " + cord.Name);
                        return false;
                    }

                    // Unnamed Cords were never added to the name map, so there is nothing to
                    // remove there.
                    if (!cord.Name.IsNullOrEmpty())
                    {
                        nameToCord.Remove(cord.Name);
                    }
                }
            }

            return true;
        }

        public bool TryGet(int id, out Cord cord)
        {
            lock (lockObj)
            {
                return idToCord.TryGetValue(id, out cord);
            }
        }

        public bool TryGet(string name, out Cord cord)
        {
            lock (lockObj)
            {
                return nameToCord.TryGetValue(name, out cord);
            }
        }

        /// <summary>
        /// Builds a snapshot under the lock. For example, one Cord gives "Count: 1" followed by "
        /// Id: 12, Name: Worker, Running: True".
        /// </summary>
        public string Dump()
        {
            var sb = new StringBuilder();
            lock (lockObj)
            {
                sb.AppendFormat("Count: {0}\n", idToCord.Count);
                foreach (var pair in idToCord)
                {
                    var cord = pair.Value;
                    sb.AppendFormat("  Id: {0}, Name: {1}, Running: {2}\n", cord.Id, cord.Name, cord.IsRunning);
                }
            }

            return sb.ToString();
        }
    }
}
