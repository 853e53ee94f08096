using UnityEngine;

/// <summary>
/// Device uptime helper (Android)
/// </summary>
public static class DeviceUptime
{
    /// <summary>
    /// Returns Device ElapsedRealtime in milliseconds.
    /// </summary>
    private static ulong GetDeviceUptime()
    {
        using (var systemClock = new AndroidJavaClass("android.os.SystemClock"))
        {
            // elapsedRealtime is a Java long of milliseconds since boot, including deep sleep;
            // Android only.
            return (ulong) systemClock.CallStatic<long>("elapsedRealtime");
        }
    }

    public static ulong GetSystemUptime()
    {
        return GetDeviceUptime();
    }
}
