/*
 * Bit flags for find queries, one bit each with values 1 to 32; None is 0 and options combine with
 * |.
 */
using System;
using UnityEngine;

namespace MT {
    [Flags]
    public enum FindOptions {
        None = 0,
        AllowNotActive = 1 << 0,
        WithoutNextSceneArea = 1 << 1,
        CurrentAreaOnly = 1 << 2,
        Occupied = 1 << 3,
        PlayedSceneArea = 1 << 4,
        WithoutNotPlayedSceneArea = 1 << 5,
    }
}
