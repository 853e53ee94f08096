using System;

namespace Melvezo
{
    /// Times the framework reads (chore waits, expiries, delayed messages).
    public static class TimeEx
    {
        public static float Time { get { return UnityEngine.Time.time; } }
        public static float RealtimeSinceStartup { get { return UnityEngine.Time.realtimeSinceStartup; } }

        public static DateTime TimeAfterDelay(float delay)
        {
            return DateTime.Now.AddSeconds(delay);
        }
    }
}
