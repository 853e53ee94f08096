// Stand-in for the UnityEngine enums of the core: HideFlags, SendMessageOptions, RuntimePlatform, LogType, NetworkReachability, SystemLanguage.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        /// <summary>
        /// Unity also defines ReachableViaCarrierDataNetwork = 1, so a reachability value of 1 has
        /// no name in this stub.
        /// </summary>
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Spanish = 34,
        ChineseSimplified = 40,
        ChineseTraditional = 41
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
