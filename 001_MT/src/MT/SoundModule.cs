/*
 * Wraps MasterAudio playback behind static calls for background music on one playlist controller,
 * one-shot sound effects, and mixer snapshots. BGM and effect mute flags are persisted in
 * BasicStorage; setting either one saves storage and then applies the mute right away to the
 * playlist or to every group bus. Sound state is set up lazily: the first PlayBGM, PlayPrefixedBGM
 * or PlaySound call switches to the original snapshot and applies both stored mute flags, and a
 * regained-focus message re-applies them after that. Mute changes can also arrive as MuteBGMCall
 * and MuteSoundCall messages, and PlaySoundAndWaitUntilFinished yields until a PlayCompleted
 * message keyed by the sound name arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

using DarkTonic.MasterAudio;

using Melvezo;
using MT.Model;

namespace MT
{
    public class SoundModule : Module
    {
        public class MuteBGMCall : MessageBase
        {
            public bool Value;
        }

        public class MuteSoundCall : MessageBase
        {
            public bool Value;
        }

        public class PlayCompleted : MessageBase
        {
        }
        
        public const string ORIGINAL_SNAPSHOT_NAME = "Snapshot";
        public const string FILTERED_SNAPSHOT_NAME = "Snapshot_Filter";
        public const string RUNWAY_SNAPSHOT_NAME = "Snapshot_runway";

        /// <summary>
        /// Every BGM query and control in this class targets the controller with this name.
        /// </summary>
        private const string PLAYLIST_CONTROLLER_NAME = "PlaylistController";

        /// <summary>
        /// Set once by InitializeSoundStatus and never cleared, so snapshot and mute setup run only
        /// on the first play call.
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// Setting always saves storage and re-applies the mute, even if the value is unchanged;
        /// the message handlers check for a change first to avoid that.
        /// </summary>
        public static bool IsBGMMute
        {
            get { return BasicStorage.BGMMute; }
            set
            {
                BasicStorage.BGMMute = value;
                StorageModule.Save<BasicStorage>();

                UpdateMuteBGMStatus();
            }
        }

        public static bool IsSoundMute
        {
            get { return BasicStorage.SoundMute; }
            set
            {
                BasicStorage.SoundMute = value;
                StorageModule.Save<BasicStorage>();

                UpdateMuteFXStatus();
            }
        }

        [Handler]
        void Handler(MuteBGMCall call)
        {
            // Skips the save and re-apply when the requested state already holds.
            if (call.Value == IsBGMMute)
                return;

            IsBGMMute = call.Value;
        }

        [Handler]
        void Handler(MuteSoundCall call)
        {
            if (call.Value == IsSoundMute)
                return;

            IsSoundMute = call.Value;
        }

        /// <summary>
        /// On regaining focus, re-applies both stored mute states; losing focus, or any focus
        /// change before the first play call, does nothing.
        /// </summary>
        [Handler]
        void Handler(Melvezo.Execution.Focused msg)
        {
            if (false == msg.Focus)
                return;

            if (false == isInitialized)
                return;

            UpdateMuteBGMStatus();
            UpdateMuteFXStatus();
            Debug.Log("SoundModule: Mute statuses are updated.");
        }

        #region BGM INTERFACE
        public static void PlayBGM(string playListName)
        {
            InitializeSoundStatus();
            MasterAudio.StartPlaylist(PLAYLIST_CONTROLLER_NAME, playListName);
        }

        /// <summary>
        /// Switches to the playlist without starting it (false), then starts the named clip
        /// explicitly.
        /// </summary>
        public static void PlayBGM(string playListName, string clipName)
        {
            InitializeSoundStatus();
            MasterAudio.ChangePlaylistByName(PLAYLIST_CONTROLLER_NAME, playListName, false);
            PlayBGMClip(clipName);
        }

        /// <summary>
        /// Does not run InitializeSoundStatus, so calling it before any other play call skips the
        /// first-time snapshot and mute setup.
        /// </summary>
        public static void PlayBGMClip(string clipName)
        {
            MasterAudio.TriggerPlaylistClip(clipName);
        }

        /// <summary>
        /// Returns false both when auto-advance is off and when the controller is missing; only the
        /// warning log tells the two apart.
        /// </summary>
        public static bool GetCurrentPlaylistAutoAdvance()
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.GetCurrentPlaylistAutoAdvance(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return false;
            }

            return controller.isAutoAdvance;
        }

        public static void SetCurrentPlaylistAutoAdvance(bool autoAdvance)
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.SetCurrentPlaylistAutoAdvance(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return;
            }

            controller.isAutoAdvance = autoAdvance;
        }

        public static MasterAudio.Playlist GetCurrentPlaylist()
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.GetCurrentPlaylist(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return null;
            }

            MasterAudio.Playlist playlist = controller.CurrentPlaylist;
            if (playlist == null)
            {
                Debug.LogWarning("SoundModule.GetCurrentPlaylist(): No current playlist: " + PLAYLIST_CONTROLLER_NAME);
                return null;
            }

            return playlist;
        }

        public static AudioClip GetCurrentPlaylistClip()
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.GetCurrentPlaylistClip(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return null;
            }

            AudioClip clip = controller.CurrentPlaylistClip;
            if (clip == null)
            {
                Debug.LogWarning("SoundModule.GetCurrentPlaylistClip(): No current clip: " + PLAYLIST_CONTROLLER_NAME);
                return null;
            }

            return clip;
        }

        /// <summary>
        /// Subscribes to the controller present now; if the controller is missing, the handler is
        /// not attached and only a warning is logged.
        /// </summary>
        public static void AddSongChangeEventHandler(PlaylistController.SongChangedEventHandler handler)
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.AddSongChangeEventHandler(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return;
            }

            controller.SongChanged += handler;
        }

        public static void RemoveSongChangeEventHandler(PlaylistController.SongChangedEventHandler handler)
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.RemoveSongChangeEventHandler(): No current controller: " + PLAYLIST_CONTROLLER_NAME);
                return;
            }

            controller.SongChanged -= handler;
        }

        /// <summary>
        /// The snapshot is looked up on the mixer routed to the playlist controller, so a missing
        /// controller also prevents switching effect snapshots.
        /// </summary>
        public static void SwitchAudioSnapshot(string snapshotName)
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.SwitchAudioSnapshot(): No such controller: " + PLAYLIST_CONTROLLER_NAME);
                return;
            }

            AudioMixerSnapshot targetSnapshot = controller.mixerChannel.audioMixer.FindSnapshot(snapshotName);
            if (targetSnapshot == null)
            {
                Debug.LogWarning("SoundModule.SwitchAudioSnapshot() No such snapshot: " + snapshotName);
                return;
            }

            // A 0.01 second transition makes the switch nearly instant while still going through
            // the mixer's transition.
            targetSnapshot.TransitionTo(0.01f);
        }

        /// <summary>
        /// Collects every playlist whose name starts with the prefix into the shared candidates
        /// list and starts one picked by RandomEx.Range; an empty or null pick is logged and
        /// nothing plays.
        /// </summary>
        public static void PlayPrefixedBGM(string bgmPrefix)
        {
            InitializeSoundStatus();
            candidates.Clear();

            List<MasterAudio.Playlist> playlists = MasterAudio.MusicPlaylists;
            for (int i = 0; i < playlists.Count; i++)
            {
                MasterAudio.Playlist playlist = playlists[i];
                if (playlist.playlistName.StartsWith(bgmPrefix))
                {
                    candidates.Add(playlist.playlistName);
                }
            }
            string bgmName = RandomEx.Range(candidates);
            if (true == bgmName.IsNullOrEmpty())
            {
                Debug.LogError("SoundModule.PlayPrefixedBGM(): No such BGM: " + bgmPrefix);
                return;
            }

            // Starts by playlist name alone, unlike PlayBGM, which names the controller.
            MasterAudio.StartPlaylist(bgmName);
        }

        /// <summary>
        /// Static scratch list cleared at the start of each PlayPrefixedBGM call.
        /// </summary>
        private static List<string> candidates = new List<string>();

        public static void StopBGM(float fadeTime=0.0f)
        {
            PlaylistController controller = GetPlaylistController(PLAYLIST_CONTROLLER_NAME);
            if (controller == null)
            {
                Debug.LogWarning("SoundModule.SwitchAudioSnapshot(): No such controller: " + PLAYLIST_CONTROLLER_NAME);
                return;
            }

            // A fade drops the volume to zero, stops, then restores the saved volume in the
            // callback so the next playlist is not silent; a fade time of zero or less stops at
            // once.
            if (0.0f < fadeTime)
            {
                float originalVolume = controller._playlistVolume;
                controller.FadeToVolume(0.0f, fadeTime, () =>
                {
                    controller.StopPlaylist(false);
                    controller._playlistVolume = originalVolume;
                });
            }
            else
            {
                controller.StopPlaylist(false);
            }
        }
        #endregion

        #region SOUND INTERFACE
        /// <summary>
        /// Goes through the properties, so each flag that changes is saved to storage and applied;
        /// flags already set are left alone.
        /// </summary>
        public static void DisableAllSound()
        {
            if (false == IsBGMMute)
                IsBGMMute = true;

            if (false == IsSoundMute)
                IsSoundMute = true;
        }

        public static void EnableAllSound()
        {
            if (true == IsBGMMute)
                IsBGMMute = false;

            if (true == IsSoundMute)
                IsSoundMute = false;
        }

        public static void PlaySound(string name, float volume = 1.0f, float delay = 0.0f)
        {
            // On Windows, nothing plays while Scouter.IsActive() is true.
            if (UnityPlatform.IsForWindows && Scouter.IsActive())
                return;

            InitializeSoundStatus();
            MasterAudio.PlaySound(name, volume, null, delay);
        }

        /// <summary>
        /// Yields until the played variation reports that it has finished; if nothing played or
        /// there is no acting variation, it ends at once instead of waiting.
        /// </summary>
        public static IEnumerator PlaySoundAndWaitUntilFinished(string name, float volume = 1.0f, float delay = 0.0f)
        {
            if (UnityPlatform.IsForWindows && Scouter.IsActive())
                yield break;

            InitializeSoundStatus();
            PlaySoundResult result = MasterAudio.PlaySound(name, volume, null, delay);
            if (null == result || null == result.ActingVariation)
                yield break;

            // The finish event is turned into a PlayCompleted message keyed by the sound name,
            // which the wait below listens for.
            result.ActingVariation.SoundFinished += () =>
            {
                new PlayCompleted().Dispatch(name);
            };

            yield return WaitFor.Message<PlayCompleted>(name);
        }


        public static void StopSound(string name)
        {
            MasterAudio.StopAllOfSound(name);
        }

        public static bool IsPlaying(string name)
        {
            return MasterAudio.IsSoundGroupPlaying(name);
        }
        #endregion

        #region INTERNAL FUNCTIONS
        static PlaylistController GetPlaylistController(string controllerName)
        {
            return PlaylistController.InstanceByName(controllerName, true);
        }

        static void MuteBGM()
        {
            MasterAudio.MutePlaylist(PLAYLIST_CONTROLLER_NAME);
        }

        /// <summary>
        /// Effects are muted per group bus, so groups not routed to a bus are not muted by this.
        /// </summary>
        static void MuteFX()
        {
            foreach (var bus in MasterAudio.GroupBuses)
            {
                MasterAudio.MuteBus(bus.busName);
            }
        }

        static void UnmuteBGM()
        {
            MasterAudio.UnmutePlaylist(PLAYLIST_CONTROLLER_NAME);
        }

        static void UnmuteFX()
        {
            foreach (var bus in MasterAudio.GroupBuses)
            {
                MasterAudio.UnmuteBus(bus.busName, true);
            }
        }

        static void UpdateMuteBGMStatus()
        {
            if (true == IsBGMMute)
                MuteBGM();
            else
                UnmuteBGM();
        }

        static void UpdateMuteFXStatus()
        {
            if (true == IsSoundMute)
                MuteFX();
            else
                UnmuteFX();
        }

        /// <summary>
        /// Order matters: the snapshot is reset first, then both stored mute flags are applied, and
        /// only then is the module marked initialized.
        /// </summary>
        static void InitializeSoundStatus()
        {
            if (true == isInitialized)
                return;

            SwitchAudioSnapshot(ORIGINAL_SNAPSHOT_NAME);
            UpdateMuteBGMStatus();
            UpdateMuteFXStatus();

            isInitialized = true;
        }
        #endregion
    }

}
