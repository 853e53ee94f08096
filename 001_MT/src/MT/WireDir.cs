/*
 * Wire direction flags with no zero member; for example, Up | Right is 9.
 */
using System;

namespace MT {
    [Flags]
    public enum WireDir : int {
        Up = 1 << 0,
        Down = 1 << 1,
        Left = 1 << 2,
        Right = 1 << 3,
    }
}
