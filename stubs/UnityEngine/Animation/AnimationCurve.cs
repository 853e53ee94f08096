// Stand-in for UnityEngine.AnimationCurve and Keyframe: a curve of keys with tangents, evaluated by cubic Hermite interpolation.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// keys is a plain field here, so editing an element changes the curve at once; Unity's
        /// keys property returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        // Outside the keys the curve holds the first/last value.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time)
                return last.value;

            int i = 1;
            while (keys[i].time < time)
                i++;
            var a = keys[i - 1];
            var b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f)
                return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                return a.value;

            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value
                 + (t3 - 2f * t2 + t) * a.outTangent * dt
                 + (-2f * t3 + 3f * t2) * b.value
                 + (t3 - t2) * b.inTangent * dt;
        }
    }
}
