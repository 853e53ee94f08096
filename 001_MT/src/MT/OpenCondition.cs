/*
 * Serializable enums for what opens content and how, with four conditions and two open types.
 */
using System;
using UnityEngine;

namespace MT {
    [Serializable]
    public enum OpenCondition {
        ChapterUnlock,
        ChapterClear,
        EpisodeClear,
        Progress,
    }

    [Serializable]
    public enum OpenType {
        Unlock,
        Collect,
    }
}
