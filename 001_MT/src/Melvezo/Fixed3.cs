/*
 * Three T values held in public fields, read and written by index through one switch per accessor:
 * 0, 1 and 2 select Item0, Item1 and Item2.
 */
using System;

namespace Melvezo
{
    /// Three values of T kept inline (a struct), reached by index 0 to 2.
    [Serializable]
    public struct Fixed3<T>
    {
        public T Item0;
        public T Item1;
        public T Item2;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Item0;
                    case 1: return Item1;
                    case 2: return Item2;
                    // Negative or larger indices throw IndexOutOfRangeException, e.g. -1 gives the
                    // message "Fixed3: -1".
                    default: throw new IndexOutOfRangeException("Fixed3: " + index);
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item0 = value; break;
                    case 1: Item1 = value; break;
                    case 2: Item2 = value; break;
                    default: throw new IndexOutOfRangeException("Fixed3: " + index);
                }
            }
        }
    }
}
