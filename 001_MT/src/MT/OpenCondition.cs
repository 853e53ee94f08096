using System;
using UnityEngine;

namespace MT {
    [Serializable]
    public enum OpenCondition {
        ChapterUnlock,
        ChapterClear,
        EpisodeClear,
    }

    [Serializable]
    public enum OpenType {
        Unlock,
        Collect,
    }
}
