using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// Read-only view of a list whose items are seen as T (e.g. a List<Impl> as IInterface).
    public class ReadOnlyListCasted<T> : IReadOnlyList<T>
    {
        private readonly IList list;

        public ReadOnlyListCasted(IList list_)
        {
            list = list_;
        }

        public int Count { get { return list.Count; } }
        public T this[int index] { get { return (T)list[index]; } }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < list.Count; ++i) yield return (T)list[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
