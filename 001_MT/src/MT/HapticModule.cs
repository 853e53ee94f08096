/*
 * Plays NiceVibrations haptics for game events, but only when the device passes the support check,
 * the persisted mute flag is off and no haptic has yet played since the last Update. OnRegistered
 * initializes iOS haptics and caches the support result; until it has run, TriggerHaptic does
 * nothing. Update reopens a per-frame gate, and ExecuteHaptic closes it after each vibration, so
 * later immediate requests in the same frame are dropped. The game's HapticType values are mapped
 * onto NiceVibrations types, and every click message triggers the UI type unless it is suppressed
 * for the debug menu.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Game-level haptic names; ExecuteHaptic maps several of them onto the same NiceVibrations
    /// style.
    /// </summary>
    public enum HapticType
    {         
        Selection,
        UI,
        LightImpact,
        MediumImpact,
        HeavyImpact,
        Success,
        Failure,
        Warning,

        /// <summary>
        /// Event-specific entries: DeployBomb and ExplodeBomb play a light impact, and StageDefault
        /// plays a selection tick.
        /// </summary>
        DeployBomb,
        ExplodeBomb,
        StageDefault, // 스테이지 클리어/실패 

        // Special
        None
    }

    public class HapticModule : Melvezo.Module
    {
        /// <summary>
        /// Set once OnRegistered has run; until then TriggerHaptic returns at once.
        /// </summary>
        private static bool isInitialized;
        /// <summary>
        /// Per-frame gate: Update sets it to true, and ExecuteHaptic sets it to false after any
        /// vibration plays.
        /// </summary>
        private static bool isAvailable;

        //---------------------------------------------------------------------
        // UNITY
        //---------------------------------------------------------------------
        public static bool HapticSupportStatus { get; private set; }
        /// <summary>
        /// Reads and writes the mute flag in BasicStorage, so it survives restarts; the setter
        /// saves the storage right away.
        /// </summary>
        public static bool HapticMuteStatus {
            get { return Model.BasicStorage.HapticMute; }
            set
            {
                Model.BasicStorage.HapticMute = value;
                Melvezo.StorageModule.Save<Model.BasicStorage>();
            }
        }

        public override void OnRegistered()
        {
            // Android에서는 작동하지 않음. iOS일 경우에만 Initialize 수행
            MMVibrationManager.iOSInitializeHaptics();

            // Cached once at registration, because TriggerHaptic checks it on every call.
            HapticSupportStatus = IsHapticSupported();

            isInitialized = true;
        }

        /// <summary>
        /// Runs every frame and reopens the gate, so the first request in a frame plays and later
        /// immediate ones are skipped.
        /// </summary>
        public override void Update()
        {
            // Single-Frame에 한 번만 햅틱을 출력하도록 개량 (NiceVibration이 연타되는 경우를 관찰함)
            // OnUnregistering에서 isAvailable을 false로 해줄 필요가 없다.
            isAvailable = true;
        }

        public override void OnUnregistering()
        {
            // Android에서는 작동하지 않음. iOS일 경우에만 Release 수행
            MMVibrationManager.iOSReleaseHaptics();
        }

        //---------------------------------------------------------------------
        // MESSAGE HANDLERS
        //---------------------------------------------------------------------
        [Melvezo.Handler]
        void Handler_Clicked(Melvezo.InputAssistant.Clicked msg)
        {
            // A click on a dev command button gives no UI haptic while the debug menu's "MT
            // Haptic" tab is selected. Other buttons always get one.
            if (msg.GameObject.name.Contains("DevCommandButtonPrefab"))
            {
                var debugPanel = Melvezo.GameSystem.FindModule<DebugMenuCanvasController>();
                if (debugPanel != null && debugPanel.GetSelectedTabName() == "MT Haptic")
                    return;
            }
            
            TriggerHaptic(HapticType.UI);
        }

        //---------------------------------------------------------------------
        // METHODS
        // 
        // - WaitFor 없이 바로 출력하려면 여기의 Static 메서드를 사용하자!
        //---------------------------------------------------------------------
        public static void TriggerHaptic(HapticType hapticType, float delay = 0)
        {
            // The four checks are made when the haptic is requested. Any of them failing drops the
            // request silently, with no queueing.
            if (!isInitialized) return;
            if (!isAvailable) return;
            if (!HapticSupportStatus) return;
            if (HapticMuteStatus) return;

            // With a positive delay, the gate, mute and support are only checked now. The delayed
            // ExecuteHaptic plays without checking them again, even if another haptic already
            // played in that frame.
            if (delay > 0)
                Melvezo.Chore.Execute(HapticChore(hapticType, delay));
            else ExecuteHaptic(hapticType);
        }

        private static bool IsHapticSupported()
        {
            // SDK 26(Android 8.0)이 지원되는 것부터 그 위 버전까지
            // 26 도 지원되지 않던 기기는 안타깝게 탈락.
            return (MMVibrationManager.AndroidSDKVersion() >= 26);
        }

        private static System.Collections.IEnumerator HapticChore(HapticType hapticType, float delay = 0)
        {
            // The delay is measured in game seconds through WaitFor.GameSeconds.
            if (delay > 0)
                yield return Melvezo.WaitFor.GameSeconds(delay);

            ExecuteHaptic(hapticType);
        }

        private static void ExecuteHaptic(HapticType hapticType)
        {
            // This flag is only set by cases that actually vibrate, so None and unknown values
            // leave the frame gate open.
            var hasPlayedHapticThisTime = false;
            switch (hapticType)
            {
                case HapticType.Selection:
                case HapticType.UI:
                case HapticType.StageDefault:
                    MMVibrationManager.Haptic(HapticTypes.Selection);
                    hasPlayedHapticThisTime = true;
                    break;

                case HapticType.LightImpact:
                case HapticType.DeployBomb:
                case HapticType.ExplodeBomb:
                    MMVibrationManager.Haptic(HapticTypes.LightImpact);
                    hasPlayedHapticThisTime = true;
                    break;

                case HapticType.MediumImpact:
                    MMVibrationManager.Haptic(HapticTypes.MediumImpact);
                    hasPlayedHapticThisTime = true;
                    break;

                case HapticType.HeavyImpact:
                    MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
                    hasPlayedHapticThisTime = true;
                    break;

                case HapticType.Success:
                    MMVibrationManager.Haptic(HapticTypes.Success);
                    hasPlayedHapticThisTime = true;
                    break;
                                
                case HapticType.Failure:
                    MMVibrationManager.Haptic(HapticTypes.Failure);
                    hasPlayedHapticThisTime = true;
                    break;

                case HapticType.Warning:
                    MMVibrationManager.Haptic(HapticTypes.Warning);
                    hasPlayedHapticThisTime = true;
                    break;

                // None is a deliberate no-op that leaves the gate open for another haptic this
                // frame.
                case HapticType.None:
                    // 경고 없이 넘어간다.
                    break;

                // Each declared HapticType has its own case, so this branch is reached only by
                // values cast from integers outside the enum.
                default:
                    UnityEngine.Debug.LogWarning("동작이 정의되지 않은 햅틱입니다. HapticType=" + hapticType);
                    break;
            }

            if (hasPlayedHapticThisTime)
                isAvailable = false;
        }
    }
}
