/*
 * Runs a full-screen music player with auto-scrolling credits. Showing it swaps the town sound
 * bundle for the credit bundle, starts a fixed playlist and begins an endless scroll of credit
 * rows that were built once at registration. Hiding reverses each step and resumes the town BGM.
 * Show and Hide both run behind a focus transition, and the isStable flag is set only after Show
 * finishes and cleared at the start of Hide, so closing is refused in between.
 * SetupAndStartBGMController fills the song list and the clip-to-name map and CleanupBGMController
 * empties them; the Prev/Next buttons step through that list from lastplayedSongName, which the
 * song-change callback keeps current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using static Melvezo.InputAssistant;

namespace MT
{
    public class BGMPlayerCanvasController : Module
    {
        /// <summary>
        /// Message with no payload; dispatching it opens the player unless the canvas is already
        /// active.
        /// </summary>
        public class ShowCall : MessageBase { }

        [SceneObject("UIRoot/BGMPlayerCanvas")]
        RectTransform canvasTr;
        [SceneObject("UIRoot/BGMPlayerCanvas/BGMController/SongTitleText")]
        Text songTitleText;
        [SceneObject("UIRoot/BGMPlayerCanvas/Credits/ScrollRect")]
        ScrollRect creditScrollRect;
        [SceneObject("UIRoot/BGMPlayerCanvas/Credits/ScrollRect/Viewport")]
        RectTransform creditViewport;
        [SceneObject("UIRoot/BGMPlayerCanvas/Credits/ScrollRect/List")]
        RectTransform creditList;
        [Injection]
        TownModule townModule;
        [Injection]
        AppStateModule appStateModule;

        [Managed]
        Chore creditAutoScrollChore;

        /// <summary>
        /// Row views spawned in OnRegistered, one per CREDIT_MEMBER_INFOS entry in list order, and
        /// handed to Smart.Cleanup in OnUnregistering.
        /// </summary>
        List<GameObject> creditMemberViews = new List<GameObject>();

        /// <summary>
        /// Upward distance in anchored-position units that PlayCreditAutoScroll adds once per
        /// frame, so the scroll speed follows the frame rate.
        /// </summary>
        const float CREDIT_Y_POSITION_DELTA = 0.5f;

        /// <summary>
        /// Playlist name passed to SoundModule.PlayBGM; the song list is then read from whatever
        /// playlist becomes current after that call.
        /// </summary>
        const string BGM_PLAYLIST_NAME = "RunwayStoryOST";
        /// <summary>
        /// Song names in playlist order, used by Prev/Next to wrap around; empty until
        /// SetupAndStartBGMController fills it.
        /// </summary>
        List<string> bgmSongNames = new List<string>();
        /// <summary>
        /// Maps a clip name to its song name, because the song-change callback receives clip names
        /// while the title text and ChangeSong work with song names.
        /// </summary>
        Dictionary<string, string> bgmClipToSongName = new Dictionary<string, string>();
        /// <summary>
        /// Song name from the last recognised change in OnSongChanged. CleanupBGMController does
        /// not clear it, so reopening the player resumes that song. It is set to null when the
        /// current clip is not in the playlist.
        /// </summary>
        string lastplayedSongName;

        /// <summary>
        /// Screen.sleepTimeout saved by Show before it disables sleep, and restored by Hide.
        /// </summary>
        int originalSleepTimeout;
        /// <summary>
        /// hasOriginalAutoAdvance records that a value was actually saved, so CleanupBGMController
        /// restores auto-advance only after SetupAndStartBGMController has read it.
        /// </summary>
        bool originalAutoAdvance;
        bool hasOriginalAutoAdvance;
        /// <summary>
        /// True only between the end of Show and the start of Hide, so close requests that arrive
        /// during either transition are ignored.
        /// </summary>
        bool isStable;

        /// <summary>
        /// One credit row. A default entry leaves both texts null and gives a blank spacer row, and
        /// an empty Role continues the role above it.
        /// </summary>
        public struct CreditMemberInfo
        {
            public string Role;
            public string Name;
        }

        /// <summary>
        /// Rows in display order; the long run of blank entries before the last two lines pushes
        /// those lines further down the scroll.
        /// </summary>
        static readonly List<CreditMemberInfo> CREDIT_MEMBER_INFOS = new List<CreditMemberInfo>()
        {
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Producer", Name = "Evan Holt" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Director", Name = "Nora Quill" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Game Designer", Name = "Tobias Wren" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Game Writer", Name = "Mira Sol" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Artist", Name = "Lena Brook" },
            new CreditMemberInfo() { Role = "", Name = "Ivy Marsh" },
            new CreditMemberInfo() { Role = "", Name = "Oscar Dale" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Programmer", Name = "Felix Stone" },
            new CreditMemberInfo() { Role = "", Name = "Hugo Reed" },
            new CreditMemberInfo() { Role = "", Name = "Owen Fields" },
            new CreditMemberInfo() { Role = "", Name = "Silas Grant" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Visual Effect Designer", Name = "Rhea Vance" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "UI Designer", Name = "Clara Moss" },
            new CreditMemberInfo() { Role = "", Name = "Dean Frost" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Animator", Name = "Greta Lane" },
            new CreditMemberInfo() { Role = "", Name = "Milo Cross" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Silvervine Server Engine 2", Name = "Victor Hale" },
            new CreditMemberInfo() { Role = "", Name = "Adrian Pike" },
            new CreditMemberInfo() { Role = "", Name = "Bruno West" },
            new CreditMemberInfo() { Role = "", Name = "Colin Ash" },
            new CreditMemberInfo() { Role = "", Name = "Darren Fox" },
            new CreditMemberInfo() { Role = "", Name = "Elliot Shaw" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Voice Actor", Name = "Gordon Blake (Jamie)" },
            new CreditMemberInfo() { Role = "", Name = "Henry Cole (Jerome)" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Voice Recording ", Name = "Example Audio Works Ltd." },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Sound Designer", Name = "Isaac Hart" },
            new CreditMemberInfo() { Role = "", Name = "June Wells" },
            new CreditMemberInfo() { Role = "", Name = "Kai Norton" },
            new CreditMemberInfo() { Role = "", Name = "Leo Price" },
            new CreditMemberInfo() { Role = "", Name = "Maya Fischer" },
            new CreditMemberInfo() { Role = "", Name = "Noel Carter" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Music Composer & Arranger", Name = "Paul Hensley" },
            new CreditMemberInfo() { Role = "", Name = "Quinn Avery" },
            new CreditMemberInfo() { Role = "", Name = "Rosa Keller" },
            new CreditMemberInfo() { Role = "", Name = "Sam Porter" },
            new CreditMemberInfo() { Role = "", Name = "Theo Walsh" },
            new CreditMemberInfo() { Role = "", Name = "Uma Finch" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Recording Engineer", Name = "Noel Carter" },
            new CreditMemberInfo() { Role = "", Name = "Vera Lowe" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Business Development", Name = "Wade Morris" },
            new CreditMemberInfo() { Role = "", Name = "Ivy Marsh" },
            new CreditMemberInfo() { Role = "", Name = "Xena Bright" },
            new CreditMemberInfo() { Role = "", Name = "Yara Dunn" },
            new CreditMemberInfo() { Role = "", Name = "Zoe Hunt " },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Web Promotion", Name = "Aaron Bell" },
            new CreditMemberInfo() { Role = "", Name = "Bella Ford" },
            new CreditMemberInfo() { Role = "", Name = "Cora Lynn" },
            new CreditMemberInfo() { Role = "", Name = "Dana Page" },
            new CreditMemberInfo() { Role = "", Name = "Erin Rose Tate" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "QA", Name = "Frank Olsen" },
            new CreditMemberInfo() { Role = "", Name = "Gina Parks" },
            new CreditMemberInfo() { Role = "", Name = "Harvey Long" },
            new CreditMemberInfo() { Role = "", Name = "Ian Mercer" },
            new CreditMemberInfo() { Role = "", Name = "Jonas Hill" },
            new CreditMemberInfo() { Role = "", Name = "Karl Dorsey" },
            new CreditMemberInfo() { Role = "", Name = "Lucy Barnes" },
            new CreditMemberInfo() { Role = "", Name = "Megan Royce" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Technical Support", Name = "Nina Colby" },
            new CreditMemberInfo() { Role = "", Name = "Omar Bishop" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "Presented by", Name = "melveZo Studio" },
            new CreditMemberInfo() { Role = "", Name = "CYLETIX Korea Corporation" },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { },
            new CreditMemberInfo() { Role = "", Name = "Thank you" },
            new CreditMemberInfo() { Role = "", Name = "for playing!" },
        };
        
        /// <summary>
        /// Hides the canvas and spawns every credit row up front, so Show only has to scroll an
        /// already filled list.
        /// </summary>
        public override void OnRegistered()
        {
            canvasTr.SetActive(false);
            
            foreach (var creditMemberInfo in CREDIT_MEMBER_INFOS)
            {
                // Each row is parented to creditList, so moving creditList in PlayCreditAutoScroll
                // moves all rows together.
                var memberView = PrefabPool.Spawn("UI/CreditMemberView", creditList);
                
                var roleText = memberView.FindChildByName<Text>("Role");
                roleText.SetText(creditMemberInfo.Role);
                
                var nameText = memberView.FindChildByName<Text>("Name");
                nameText.SetText(creditMemberInfo.Name);
                
                creditMemberViews.Add(memberView);
            }
        }

        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);
            Smart.Cleanup(ref creditMemberViews);
        }

        /// <summary>
        /// Returns at once if the canvas is already active, so a repeated ShowCall does not rerun
        /// Show over an open player.
        /// </summary>
        [Handler(ChoreScheme.Single)]
        IEnumerator Handler(ShowCall call)
        {
            if (canvasTr.GetActiveSelf())
                yield break;

            yield return Show();
        }

        [Handler("BGMPlayerCanvas/CloseButton", ChoreScheme.Single)]
        IEnumerator Handler_CloseButton(Clicked msg)
        {
            if (IsClosable() == false)
                yield break;
            
            yield return Hide();
        }
        
        /// <summary>
        /// Back-key route with the same guard as the close button, so both routes refuse to hide
        /// during a transition.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(BackKeyModule.CloseBGMPlayerCall msg)
        {
            if (IsClosable() == false)
                yield break;
            
            yield return Hide();
        }

        /// <summary>
        /// Steps to the previous song and wraps from the first to the last; with four songs and the
        /// current one at index 0, index 3 is chosen.
        /// </summary>
        [Handler("BGMPlayerCanvas/PrevButton")]
        void Handler_PrevButton(Clicked msg)
        {
            // If no song has been recorded yet or the list is empty, the press restarts the
            // controller instead, which refills the list and starts playback.
            if (lastplayedSongName.IsNullOrEmpty() || bgmSongNames.Count == 0)
            {
                Debug.LogWarning("초기화 전에 PrevButton이 사용되었습니다.");
                SetupAndStartBGMController();
                return;
            }
                
            var curIndex = bgmSongNames.FindIndex(x => x == lastplayedSongName);
            var nextSongName = curIndex == 0 ? 
                bgmSongNames[bgmSongNames.Count - 1] : 
                bgmSongNames[curIndex - 1];
                
            ChangeSong(nextSongName);
        }

        [Handler("BGMPlayerCanvas/NextButton")]
        void Handler_NextButton(Clicked msg)
        {
            if (lastplayedSongName.IsNullOrEmpty() || bgmSongNames.Count == 0)
            {
                Debug.LogWarning("초기화 전에 NextButton이 사용되었습니다.");
                SetupAndStartBGMController();
                return;
            }
            
            var curIndex = bgmSongNames.FindIndex(x => x == lastplayedSongName);
            // Wraps from the last song to the first; with four songs and the current one at index
            // 3, index 0 is chosen, otherwise the index plus one.
            var nextSongName = curIndex == bgmSongNames.Count - 1 ? 
                bgmSongNames[0] : 
                bgmSongNames[curIndex + 1];
            
            ChangeSong(nextSongName);
        }

        bool IsClosable()
        {
            return canvasTr.GetActiveSelf() && isStable;
        }

        /// <summary>
        /// The screen is covered by the focus transition first; sounds are swapped and the playlist
        /// started while it is covered; the canvas is activated and the scroll begun; and the
        /// transition is removed only after one more frame.
        /// </summary>
        IEnumerator Show()
        {
            yield return TransitionManager.TransitionOn(TransitionType.Focus);

            // The town bundle is unloaded before the credit bundle loads, and GC.Collect runs only
            // after both steps.
            appStateModule.UnloadBundleSounds("TownSoundGroups");
            yield return appStateModule.LoadBundleSounds("CreditSoundGroups");

            GC.Collect();
            
            SetupAndStartBGMController();
            
            canvasTr.SetActive(true);
            
            // Started after the canvas is activated, because the coroutine reads the viewport
            // height and list position when it starts.
            creditAutoScrollChore = Chore.Execute(PlayCreditAutoScroll);
            
            originalSleepTimeout = Screen.sleepTimeout;
            // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen awake while the player
            // is open.
            Screen.sleepTimeout = -1;
            
            yield return WaitFor.Update();
            
            yield return TransitionManager.TransitionOffWithWaiting();
            
            // Closing through IsClosable is allowed only from this point on.
            isStable = true;
        }

        /// <summary>
        /// Clears isStable first so further close requests are ignored while this runs. Under the
        /// transition it then stops the scroll, restores the playlist settings, swaps the credit
        /// bundle back for the town bundle and replays the town BGM if one is set.
        /// </summary>
        IEnumerator Hide()
        {
            isStable = false;
            
            yield return TransitionManager.TransitionOn(TransitionType.Focus);
            
            Smart.Cleanup(ref creditAutoScrollChore);
            
            canvasTr.SetActive(false);
            
            CleanupBGMController();
            appStateModule.UnloadBundleSounds("CreditSoundGroups");
            yield return appStateModule.LoadBundleSounds("TownSoundGroups");
            
            GC.Collect();
            
            var townBGM = townModule.GetCurrentBGM();
            if(townBGM.IsNullOrEmpty() == false)
                SoundModule.PlayBGM(townModule.GetCurrentBGM());
            
            // Restores the value that Show saved.
            Screen.sleepTimeout = originalSleepTimeout;
            
            yield return WaitFor.Update();
            
            TransitionManager.TransitionOff();
        }

        /// <summary>
        /// Called from Show, and from Prev/Next when the list is empty. It plays the playlist,
        /// resuming lastplayedSongName if that is set, rebuilds the name lists from the current
        /// playlist, syncs the title to the current clip, and forces auto-advance on after saving
        /// the previous value.
        /// </summary>
        void SetupAndStartBGMController()
        {
            // Removes the handler and clears the lists before they are filled again below, so
            // repeated calls do not register OnSongChanged twice or append the songs twice.
            CleanupBGMController();
            
            if (lastplayedSongName.IsNullOrEmpty() == false)
                SoundModule.PlayBGM(BGM_PLAYLIST_NAME, lastplayedSongName);
            else
                SoundModule.PlayBGM(BGM_PLAYLIST_NAME);
            
            var currentPlaylist = SoundModule.GetCurrentPlaylist();
            if (currentPlaylist != null)
            {
                foreach (var musicSetting in currentPlaylist.MusicSettings)
                {
                    // bgmSongNames keeps playlist order for Prev/Next, and the clip map lets
                    // OnSongChanged turn clip names into song names.
                    bgmSongNames.Add(musicSetting.songName);
                    bgmClipToSongName.AddOrUpdate(musicSetting.clip.name, musicSetting.songName);
                }
            }

            var currentPlaylistClip = SoundModule.GetCurrentPlaylistClip();
            // The song-change handler is attached only at the end of this method, so the clip
            // already playing is synced to the title here. A clip outside this playlist clears
            // both the title and lastplayedSongName.
            if (currentPlaylistClip != null && bgmClipToSongName.ContainsKey(currentPlaylistClip.name))
            {
                OnSongChanged(currentPlaylistClip.name);
            }
            else
            {
                lastplayedSongName = null;
                songTitleText.SetText(string.Empty);
            }
            
            // Saves auto-advance before forcing it on so songs roll over while the player is open;
            // CleanupBGMController puts the saved value back.
            originalAutoAdvance = SoundModule.GetCurrentPlaylistAutoAdvance();
            hasOriginalAutoAdvance = true;
            SoundModule.SetCurrentPlaylistAutoAdvance(true);
            
            SoundModule.AddSongChangeEventHandler(OnSongChanged);
        }

        /// <summary>
        /// Calling this twice restores auto-advance only once, because hasOriginalAutoAdvance is
        /// cleared after the first restore. lastplayedSongName is left as it is.
        /// </summary>
        void CleanupBGMController()
        {
            if (hasOriginalAutoAdvance)
                SoundModule.SetCurrentPlaylistAutoAdvance(originalAutoAdvance);
            originalAutoAdvance = false;
            hasOriginalAutoAdvance = false;
            
            SoundModule.RemoveSongChangeEventHandler(OnSongChanged);
            bgmSongNames.Clear();
            bgmClipToSongName.Clear();
        }

        /// <summary>
        /// Ignores names that are not in the current list. The title is not set here; it changes
        /// only when OnSongChanged receives the new clip.
        /// </summary>
        void ChangeSong(string songName)
        {
            if (songName.IsNullOrEmpty())
                return;
            
            if (bgmSongNames.Contains(songName) == false)
                return;
            
            SoundModule.PlayBGMClip(songName);
        }

        /// <summary>
        /// Song-change callback that turns the reported clip name into a song name and shows it.
        /// Clips not in the map leave the title and lastplayedSongName unchanged.
        /// </summary>
        void OnSongChanged(string clipName)
        {
            if (bgmClipToSongName.ContainsKey(clipName) == false)
                return;
            
            lastplayedSongName = bgmClipToSongName[clipName];
            songTitleText.SetText(lastplayedSongName);
        }

        /// <summary>
        /// Moves creditList from one viewport height below zero up to the y it has at the bottom
        /// scroll position, by CREDIT_Y_POSITION_DELTA per frame, then holds it there until Hide
        /// cleans up the chore.
        /// </summary>
        IEnumerator PlayCreditAutoScroll()
        {
            // Setting verticalNormalizedPosition to 0 scrolls to the bottom, so the y read right
            // after this becomes the end target.
            creditScrollRect.verticalNormalizedPosition = 0f;
            
            // For a 600-high viewport and an end y of 2400, the list starts at -600 and needs
            // (2400 + 600) / 0.5 = 6000 frames to arrive.
            var scrollStartYPos = -creditViewport.rect.height;
            var scrollEndYPos = creditList.anchoredPosition.y;
            
            creditList.anchoredPosition = creditList.anchoredPosition.OverrideY(-creditViewport.rect.height);
            
            while (true)
            {
                if (creditList.anchoredPosition.y.Approximately(scrollEndYPos) == false)
                {
                    float yPos;
                    // Out-of-range positions snap back: below the start goes to the start and at
                    // or past the end goes to the end, and Mathf.Min keeps the last step from
                    // overshooting.
                    if (creditList.anchoredPosition.y < scrollStartYPos)
                        yPos = scrollStartYPos;
                    else if (creditList.anchoredPosition.y < scrollEndYPos)
                        yPos = Mathf.Min(scrollEndYPos, creditList.anchoredPosition.y + CREDIT_Y_POSITION_DELTA);
                    else
                        yPos = scrollEndYPos;

                    creditList.anchoredPosition = creditList.anchoredPosition.OverrideY(yPos);
                }

                // The loop never ends by itself; the chore stops only when Hide cleans it up.
                yield return WaitFor.Update();
            }
        }
    }
}
