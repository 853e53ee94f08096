// Stand-in for MoreMountains Nice Vibrations (haptics plug-in): a Linux standalone player has no
// vibration motor and no Android SDK, so haptics are reported unsupported and calls do nothing.
// Haptic takes the game's HapticTypes enum (it is built with the game, not in this assembly).
using System;

namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager
    {
        public static void iOSInitializeHaptics()
        {
        }

        public static void iOSReleaseHaptics()
        {
        }

        // The Android API level; 0 when not on Android.
        public static int AndroidSDKVersion()
        {
            return 0;
        }

        public static void Haptic<THapticTypes>(THapticTypes type) where THapticTypes : Enum
        {
        }
    }
}
