// Stand-in for UnityEngine.Application: a Linux standalone player named "MT"; its data folder is 001_MT/Assets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string s_DataPath;
        static string s_PersistentDataPath;
        [ThreadStatic] static bool s_InLogCallback;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        public static string productName => "MT";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static bool genuineCheckAvailable => false;
        public static bool genuine => false;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // The project's Assets folder: set by the host, else found by walking up to a folder holding 001_MT/Assets.
        public static string dataPath
        {
            get => s_DataPath ?? (s_DataPath = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory) ?? Path.GetFullPath("Assets").Replace('\\', '/'));
            set => s_DataPath = value == null ? null : Path.GetFullPath(value).Replace('\\', '/').TrimEnd('/');
        }

        static string FindAssets(string dir)
        {
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent) {
                var assets = Path.Combine(d.FullName, "001_MT", "Assets");
                if (Directory.Exists(assets))
                    return assets.Replace('\\', '/');
            }
            return null;
        }

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        // Where the player keeps its files (PlayerPrefs, saves): under the user's local application data; settable by a host or test.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null) {
                    // On Linux this folder resolves to ~/.local/share, so files land in a folder
                    // named MT there, whereas Unity's Linux player keeps them under
                    // ~/.config/unity3d in folders named for the company and product.
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(root))
                        root = Path.GetTempPath();
                    persistentDataPath = Path.Combine(root, productName);
                }
                return s_PersistentDataPath;
            }
            set
            {
                Directory.CreateDirectory(value);
                s_PersistentDataPath = Path.GetFullPath(value).Replace('\\', '/').TrimEnd('/');
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var path = Path.Combine(Path.GetTempPath(), productName).Replace('\\', '/');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only these six languages are told apart, and any other culture reads as English,
                // whereas Unity reports many more SystemLanguage values.
                switch (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
                    case "ko": return SystemLanguage.Korean;
                    case "ja": return SystemLanguage.Japanese;
                    case "zh": return SystemLanguage.Chinese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    default: return SystemLanguage.English;
                }
            }
        }

        /// <summary>
        /// Quit only raises a flag for the loop that drives the frames, whereas Unity's player
        /// exits.
        /// </summary>
        public static void Quit() { PlayerLoopStandIn.QuitRequested = true; }

        // Nothing to open headless: the request is logged.
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        // The advertising id is not available on this platform, as in Unity's standalone player.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InLogCallback)
                return;
            s_InLogCallback = true;
            try {
                logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            } finally {
                s_InLogCallback = false;
            }
        }
    }
}
