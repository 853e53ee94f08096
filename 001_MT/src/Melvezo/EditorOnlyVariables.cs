/*
 * Static properties that read and write editor settings through EditorLocalPrefsAccess. Each
 * property uses its own fixed key, and each getter supplies a default when the key is unset.
 */
using System;
using System.Text;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Editor automation, etc에서 사용할 변수값 관리 
    /// </summary>
    public class EditorOnlyVariables
    {
        /// <summary>
        /// Changing any of these key strings makes previously stored values unreachable, because
        /// the getters then fall back to their defaults.
        /// </summary>
        const string PREFNAME_PLAYMODE_STARTED_TIME = "PlayMode_StartedTime";
        const string PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE = "WatchRuntimeAssemblySource";

        const string PREFNAME_DEVELOPER_NAME = "EditorVariable_DeveloperName";
        const string PREFNAME_USE_ASSETBUNDLE_EMULATION = "EditorVariable_UseAssetBundleEmulation";

        /// <summary>
        /// Editor에서 PlayMode 시작 시간
        /// </summary>
        public static DateTime PlaymodeStartedTime {
            // DateTime.MinValue marks a time that was never recorded; compare against it before
            // using the value.
            get { return EditorLocalPrefsAccess.GetDateTime(PREFNAME_PLAYMODE_STARTED_TIME, DateTime.MinValue); }
            set { EditorLocalPrefsAccess.SetDateTime(PREFNAME_PLAYMODE_STARTED_TIME, value); }
        }

        /// <summary>
        /// [Editor only] Runtime assembly source file을 감시하면서 코드 변경 사항을 Editor에 반영 여부
        /// </summary>
        public static bool WatchRuntimeAssemblySource {
            // Defaults to true, so watching stays on until it is explicitly turned off.
            get { return EditorLocalPrefsAccess.GetBool(PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE, true); }
            set { EditorLocalPrefsAccess.SetBool(PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE, value); }
        }

        public static string DevelopName {
            get { return EditorLocalPrefsAccess.GetString(PREFNAME_DEVELOPER_NAME, string.Empty); }
            set { EditorLocalPrefsAccess.SetString(PREFNAME_DEVELOPER_NAME, value); }
        }

        public static bool UseAssetBundleEmulation {
            // Defaults to false until it is set.
            get { return EditorLocalPrefsAccess.GetBool(PREFNAME_USE_ASSETBUNDLE_EMULATION, false); }
            set { EditorLocalPrefsAccess.SetBool(PREFNAME_USE_ASSETBUNDLE_EMULATION, value); }
        }
    }
}
