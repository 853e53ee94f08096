/*
 * Colour override flags; Colors = 1|2|4|8 = 15 covers all four, while Slots equals None (0) and so
 * sets no bits.
 */
using System;
using UnityEngine;

namespace MT {
    [Flags]
    public enum OverrideType {
        None = 0,
        BodyColor = 1 << 0,
        JacketColor = 1 << 1,
        PantsColor = 1 << 2,
        FootColor = 1 << 3,

        Slots = None,
        Colors = BodyColor | JacketColor | PantsColor | FootColor,
    }
}
