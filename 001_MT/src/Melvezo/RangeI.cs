/*
 * Pair of integer bounds; the constructor stores them as given without ordering them.
 */
using System;

namespace Melvezo
{
    /// Integer range [Min, Max].
    [Serializable]
    public struct RangeI
    {
        public int Min;
        public int Max;

        public RangeI(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
