/*
 * Part specialty flags; None is implicitly 0, and HighHeels to OnePiece5 take the values 1 to 64.
 */
using System;

namespace MT {
    [Flags]
    public enum PartsSpecialty {
        None,
        HighHeels = 1 << 0,
        Exclusive = 1 << 1,
        OnePiece1 = 1 << 2,
        OnePiece2 = 1 << 3,
        OnePiece3 = 1 << 4,
        OnePiece4 = 1 << 5,
        OnePiece5 = 1 << 6,
    }
}
