// Stand-in for UnityEngine.SystemInfo: plain values describing this machine as a headless desktop device.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DeviceType { Desktop }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// Always Null here, unlike Unity, which reports the graphics API in use.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }

        // Stable for this machine, like Unity's per-device identifier.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = System.Security.Cryptography.SHA1.Create())
                    return Convert.ToHexString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
            }
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Empty here; in Unity it vibrates handheld devices.
        /// </summary>
        public static void Vibrate() { }
    }
}
