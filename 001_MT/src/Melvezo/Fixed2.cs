/*
 * Two T values held in public fields. The indexer maps 0 to Item0 and 1 to Item1, and throws
 * IndexOutOfRangeException naming the index for anything else.
 */
using System;

namespace Melvezo
{
    /// Two values of T kept inline (a struct), reached by index 0 and 1.
    [Serializable]
    public struct Fixed2<T>
    {
        public T Item0;
        public T Item1;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Item0;
                    case 1: return Item1;
                    // Example: index 2 throws with the message "Fixed2: 2".
                    default: throw new IndexOutOfRangeException("Fixed2: " + index);
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item0 = value; break;
                    case 1: Item1 = value; break;
                    default: throw new IndexOutOfRangeException("Fixed2: " + index);
                }
            }
        }
    }
}
