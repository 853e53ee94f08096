using UnityEngine;
using UnityEngine.Rendering;

namespace Melvezo
{
    /// <summary>
    /// Platform을 판별하기 위한 상수.
    /// </summary>
    public enum PlatformKind { OSX, Windows, Android, IOS, WebGL, Etc };

    public class UnityPlatform
    {
        #region Editor & Player
        public static bool IsEditor
        {
            get { return Application.isEditor; }
        }

        public static bool IsPlayer
        {
            get { return !Application.isEditor; }
        }

        public static bool IsWindowsEditor
        {
            get { return Application.platform == RuntimePlatform.WindowsEditor; }
        }

        public static bool IsMacEditor
        {
            get { return Application.platform == RuntimePlatform.OSXEditor; }
        }
        #endregion

        #region OS
        public static bool IsWindows
        {
            get { return Application.platform == RuntimePlatform.WindowsPlayer; }
        }

        public static bool IsMac
        {

            get { return Application.platform == RuntimePlatform.OSXPlayer; }
        }

        public static bool IsStandalone
        {
            get { return IsWindows || IsMac; }
        }

        public static bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public static bool IsIOS
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool IsForWindows
        {
            get
            {
#if UNITY_STANDALONE_WIN || UNITY_WSA || UNITY_SHOULD_BE_WIN
                return true;
#else
                return false;
#endif
            }
        }

        public static bool IsForIOS
        {
            get
            {
#if UNITY_IOS && !UNITY_EDITOR || UNITY_SHOULD_BE_IOS
                return true;
#else
                return false;
#endif
            }
        }

        public static bool IsForAndroid
        {
            get
            {
#if UNITY_ANDROID && !UNITY_EDITOR || UNITY_SHOULD_BE_ANDROID
                return true;
#else
                return false;
#endif
            }
        }

        public static bool IsForWebGL
        {
            get
            {
#if !UNITY_EDITOR && UNITY_WEBGL
                return true;
#else
                return false;
#endif
            }
        }

        public static PlatformKind Kind
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.OSXEditor: return PlatformKind.OSX;

                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor: return PlatformKind.Windows;

                    case RuntimePlatform.Android: return PlatformKind.Android;
                    case RuntimePlatform.IPhonePlayer: return PlatformKind.IOS;
                    case RuntimePlatform.WebGLPlayer: return PlatformKind.WebGL;

                    default: return PlatformKind.Etc;
                }
            }
        }
        #endregion


        #region Threading
        public static bool IsThreadSupported
        {
            get
            {
#if NETFX_CORE
                return false;
#else
                return true;
#endif
            }
        }
        #endregion

        #region Backend & AOT
        public static string Backend
        {
            get
            {
#if ENABLE_IL2CPP
                return "IL2CPP";
#else
                return "Mono";
#endif
            }
        }

        public static bool IsAOT
        {
            get
            {
                return Backend == "IL2CPP";
            }
        }
        #endregion

        #region JSON Serializer
        public static bool IsRequiredGenericReificaton
        {
#if !UNITY_EDITOR && UNITY_STANDALONE_WIN
            get { return true; }
#else
            get { return false; }
#endif
        }
        #endregion

        #region Build
        public static bool IsCloudBuilt
        {
            get { return false; }
        }
        #endregion

        #region Graphics
        public static bool IsOpenGL
        {
            get
            {
                switch (SystemInfo.graphicsDeviceType)
                {
                    case GraphicsDeviceType.OpenGLES2:
                    case GraphicsDeviceType.OpenGLES3:
                    case GraphicsDeviceType.OpenGLCore:
                        return true;

                    default:
                        return false;
                }
            }
        }
        #endregion
    }
}
