// Stand-in for UnityEngine.DrivenRectTransformTracker: records which RectTransform properties a layout controller drives (an editor aid).
using System;

namespace UnityEngine
{
    [Flags]
    public enum DrivenTransformProperties
    {
        Anchors = 0xF00,
    }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
