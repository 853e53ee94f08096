using UnityEngine;

namespace MT
{
    /// <summary>
    /// Asset that stores offset, rotation and scale animation curves for tiles.
    /// </summary>
    public class TileAnimationData : ScriptableObject
    {
        public AnimationCurve OffsetCurve;
        public AnimationCurve RotationCurve;
        public AnimationCurve ScaleCurve;
    }
}
