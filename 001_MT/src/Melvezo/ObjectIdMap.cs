/*
 * Gives each object a sequential long id the first time it is seen and returns the same id
 * afterwards, with all map access under one lock. Ids start at 1, and Clear resets the sequence,
 * so ids repeat after a Clear.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public class ObjectIdMap
    {
        Dictionary<object, long> objectToId = new Dictionary<object, long>();
        long idSeq;

        public int Count {
            get {
                lock(lockObj) {
                    return objectToId.Count;
                }
            }
        }

        object lockObj = new object();

        public ObjectIdMap() {
        }

        public long Register(object obj)
        {
            lock (lockObj) {
                // A lookup miss yields 0, which the counter never produces because it
                // pre-increments from 0, so 0 means the object is new.
                long id = objectToId.GetOrDefault(obj);
                if (id == 0) {
                    id = ++idSeq;
                    objectToId.Add(obj, id);
                }
                return id;
            }
        }

        public void Unregister(object obj)
        {
            lock (lockObj) {
                // idSeq is not rewound, so an object registered again later gets a new id.
                objectToId.Remove(obj);
            }
        }

        public long InquireId(object obj)
        {
			// Asking for an id registers an unknown object, so the result is never 0 and the map
			// grows.
			return Register(obj);
        }

        public string InquireStringId(object obj)
        {
            long id = InquireId(obj);
			// Example: id 7 becomes "#7".
			return string.Format("#{0}", id);
        }

        public void Clear()
        {
            lock (lockObj) {
                idSeq = 0;
                objectToId.Clear();
            }
        }
    }
}
