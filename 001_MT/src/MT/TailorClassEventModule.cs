/*
 * Runs the tailor class event: it keeps the adopted event id and its win count in StashStorage,
 * adopts or drops the event when the event list updates or a dialog is opened, and counts wins
 * toward three reward thresholds. EventInfoUpdated stores the latest event of type EVENT_TYPE and
 * re-evaluates it, StageEntered clears the per-stage flags, and entering Town rebuilds the preview
 * sprite of the next reward. AddWinCount raises the count and, on reaching a threshold, grants the
 * matching reward row and collects its costumes. The info popup shows once per adopted event,
 * tracked by a BasicStorage flag that Reset clears.
 */
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System;
using Melvezo;
using System.Threading;
using Spine;

namespace MT
{
    public class TailorClassEventModule : Module
    {
        [Injection]
        EventModule eventModule;

        public const string EVENT_TYPE = "tailorClassEvent";

        /// <summary>
        /// Latest event row of this type from eventModule; it can differ from TailorClassEventId
        /// until UpdateEvent adopts or rejects it.
        /// </summary>
        MT.Common.EventInfoRow eventInfo;

        /// <summary>
        /// Persisted id of the adopted event; an empty string means no event is running for the
        /// player.
        /// </summary>
        public string TailorClassEventId
        {
            get { return StashStorage.GetString("TAILOR_CLASS_EVENT_ID", string.Empty); }
            set { StashStorage.SetString("TAILOR_CLASS_EVENT_ID", value); }
        }

        /// <summary>
        /// Persisted win count for the adopted event, set back to 0 whenever a new event is adopted
        /// or Reset runs.
        /// </summary>
        public int TailorClassWinCount
        {
            get { return StashStorage.GetInt("TAILOR_CLASS_WIN_COUNT", 0); }
            set { StashStorage.SetInt("TAILOR_CLASS_WIN_COUNT", value); }
        }

        /// <summary>
        /// Per-stage flag set by SetEventOn and cleared on each StageEntered.
        /// </summary>
        public bool IsEventOnCurrentStage { get; protected set; }

        /// <summary>
        /// True once AddWinCount has counted a win in the current stage; cleared on StageEntered.
        /// </summary>
        public bool IsEventProceed { get; protected set; }

        /// <summary>
        /// Reward granted in the current stage; StageEntered replaces it with a new item, and
        /// IsRewarded checks its Id.
        /// </summary>
        public EventRewardDB.Item LastRewardItem { get; protected set; }

        /// <summary>
        /// Preview of the first costume in the next threshold reward; this module destroys its
        /// texture before replacing it.
        /// </summary>
        public Sprite NextRewardSprite { get; protected set; }

        [Melvezo.Handler]
        void Hanler(EventModule.EventInfoUpdated msg)
        {
            // Re-evaluates adoption against the newest event of this type each time the event list
            // changes.
            SetEventInfo(eventModule.GetActiveEvent(EVENT_TYPE));
        }

        [Melvezo.Handler]
        void Handler(StageDirectorModule.StageEntered msg)
        {
            ResetStageProperties();
        }

        [Melvezo.Handler]
        IEnumerator Handler(AppStateModule.StateChanged msg)
        {
            // The preview sprite is rebuilt only on entering Town, so it reflects the win count at
            // that moment.
            if (msg.State == AppStateModule.State.Town)
                yield return FindNextRewardSprite();
        }

        [RequestHandler(ChoreScheme.Single)]
        IEnumerator Handler(OpenDialogReq req)
        {
            // Adoption is re-checked first so the popup decision uses the current event state.
            UpdateEvent();
            // UpdateOnly requests only refresh state; the flag is saved before the popup opens, so
            // it shows at most once per adopted event.
            if (IsEventOn() && !req.UpdateOnly && !BasicStorage.TailorClassPopupShown)
            {
                BasicStorage.TailorClassPopupShown = true;
                Melvezo.StorageModule.Save<BasicStorage>();

                yield return NoticePopup();
            }

            // The reply is sent whether or not the popup opened, and only after it has closed.
            req.Reply();
        }

        public class OpenDialogReq : Melvezo.RequestBase
        {
            public bool UpdateOnly = false;
        }

        public bool IsEventOn()
        {
            // Players below stage 23 never see the event, whatever the stored state.
            if (SyncResources.StageNumber < EVENT_OPEN_STAGE)
                return false;

            // An event that has ended or is missing also clears the stored id and count, so this
            // check has that side effect.
            if (eventInfo == null || !eventModule.IsActiveEvent(eventInfo))
            {
                if (TailorClassEventId.IsNotNullOrEmpty())
                    Reset();

                return false;
            }

            // An active event that UpdateEvent did not adopt still counts as off.
            if (TailorClassEventId.IsNotNullOrEmpty())
                return true;

            return false;
        }

        public bool IsEventCleared()
        {
            if (!IsEventOn())
                return false;

            return MAX_WIN_COUNT <= TailorClassWinCount;
        }

        /// <summary>
        /// Returns reward index 1 to 3 when the win count equals a threshold shifted by adjust,
        /// else 0. With adjust 0, counts 2, 6 and 12 give 1, 2 and 3; with adjust -1, counts 1, 5
        /// and 11 do.
        /// </summary>
        public int WinCountToRewardIndex(int adjust = 0)
        {
            if (TailorClassWinCount == REWARD_4_WIN_COUNT + adjust)
                return 1;

            if (TailorClassWinCount == REWARD_5_WIN_COUNT + adjust)
                return 2;

            if (TailorClassWinCount == REWARD_6_WIN_COUNT + adjust)
                return 3;

            return 0;
        }

        /// <summary>
        /// Inverse of WinCountToRewardIndex with adjust 0; any index other than 1 to 3 gives 0.
        /// </summary>
        public int RewardIndexToWinCount(int index)
        {
            if (index == 1)
                return REWARD_4_WIN_COUNT;

            if (index == 2)
                return REWARD_5_WIN_COUNT;

            if (index == 3)
                return REWARD_6_WIN_COUNT;

            return 0;
        }

        public void SetEventOn()
        {
            IsEventOnCurrentStage = true;
        }

        public void AddWinCount()
        {
            // Wins stop counting while the event is off or at the 12-win cap, so this path never
            // raises the count past MAX_WIN_COUNT.
            if (!IsEventOn() || IsEventCleared())
                return;

            IsEventProceed = true;

            // The reward check below sees the new count, e.g. going from 5 to 6 grants index 2.
            TailorClassWinCount = TailorClassWinCount + 1;

            if (WinCountToRewardIndex() != 0)
                Reward();
        }

        public string GetCurrentEventRemainTime()
        {
            if (TailorClassEventId.IsNullOrEmpty())
                return string.Empty;

            if (eventInfo == null || !eventModule.IsActiveEvent(eventInfo))
            {
                if (TailorClassEventId.IsNotNullOrEmpty())
                    Reset();

                return string.Empty;
            }

            var remainTime = eventInfo.GetRemainTimeFromClock(TimeModule.Now());
            // Clamped so that an event whose end has passed shows zero rather than a negative
            // span.
            if (remainTime.Ticks < 0)
                remainTime = TimeSpan.Zero;
                  
            return I18N.GetLocalizedTimeSpanShort(remainTime);
        }

        public bool IsRewarded()
        {
            return LastRewardItem.Id.IsNotNullOrEmpty();
        }

        public IEnumerator NoticePopup()
        {
            // Opens the popup with AutoCloseChildDialog instead of the AutoClose default.
            yield return NoticePopupChore(DialogOptions.AutoCloseChildDialog);
        }

        /// <summary>
        /// No row clears the stored state. A new id is adopted with a fresh count only while its
        /// period runs and the player is far enough below the main stage limit. An adopted event
        /// whose period is over is cleared.
        /// </summary>
        void UpdateEvent()
        {
            if (eventInfo == null)
            {
                if (TailorClassEventId.IsNotNullOrEmpty())
                    Reset();
            }
            else if (eventInfo.Id != TailorClassEventId)
            {
                var progress = Melvezo.GameSystem.FindModule<StageProgressModule>();
                // Example: at stage 30 a limit of 50 adopts the event (49 < 50), but a limit of 49
                // does not; a missing StageProgressModule also rejects it.
                if (eventInfo.IsUntilPeriodFromClock(TimeModule.Now()) && progress != null && SyncResources.StageNumber + 19 < progress.MainStageNumberLimit)
                {
                    TailorClassEventId = eventInfo.Id;
                    TailorClassWinCount = 0;                    
                }
                else
                {
                    Reset();
                }                    
            }
            else if (!eventInfo.IsUntilPeriodFromClock(TimeModule.Now()))
            {
                Reset();
            }
        }

        void Reset()
        {
            TailorClassEventId = string.Empty;
            TailorClassWinCount = 0;

            // Clearing the flag lets the notice show again for the next adopted event, and it is
            // saved right away.
            BasicStorage.TailorClassPopupShown = false;
            Melvezo.StorageModule.Save<BasicStorage>();
        }

        void SetEventInfo(MT.Common.EventInfoRow rawData)
        {
            eventInfo = rawData;
            UpdateEvent();
        }

        void ResetStageProperties()
        {
            IsEventOnCurrentStage = false;
            IsEventProceed = false;

            // Runs on every stage entry so reward and progress flags describe only the current
            // stage.
            LastRewardItem = new EventRewardDB.Item();
        }

        void Reward()
        {
            // Computed from the count AddWinCount has already raised, so it matches the threshold
            // just reached.
            var index = WinCountToRewardIndex();
            if (index == 0)
                return;

            LastRewardItem = EventRewardDB.Get(TailorClassEventId, EVENT_TYPE, index);

            var sync = Melvezo.GameSystem.FindModule<SyncReportModule>();
            // The reward key is the event id plus index + 6, so indexes 1, 2 and 3 send the
            // suffixes _7, _8 and _9.
            sync.GainEventReward(TailorClassEventId + "_" + (index + 6), LastRewardItem);

            // Reward costumes go to the wardrobe one at a time; a null or empty list skips this.
            if (LastRewardItem.CostumeItems != null && 0 < LastRewardItem.CostumeItems.Count)
            {
                var wardrobe = Melvezo.GameSystem.FindModule<WardrobeModule>();
                foreach (var item in LastRewardItem.CostumeItems)
                    wardrobe.Collect(item);
            }
        }

        [DevCommand("MT", "옷감 이벤트 개시")]
        void StartTailorEventDevCommand()
        {
            // With clock fixed to true, the test event starts at TimeModule.Now and lasts one day.
            var clock = true;
            var start = clock ? TimeModule.Now() : TimeModule.UtcNow();
            SetEventInfo(new EventInfoRow
            {
                Active = true,
                Begin = start,
                End = start.AddDays(1),
                Id = "test",
                IsClockTime = clock,
                Type = TailorClassEventModule.EVENT_TYPE
            });
        }

        [DevCommand("MT", "옷감이벤트 카운트수정")]
        IEnumerator SetCurrentEventCount()
        {
            var dialog = InputDialog.Show("옷감이벤트 카운트", "변경 카운트", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
                yield break;

            // Input is clamped to 0..12, so 20 becomes 12; the preview sprite is then rebuilt for
            // the new count.
            TailorClassWinCount = Mathf.Clamp(dialog.Input.ToInt(), MIN_WIN_COUNT, MAX_WIN_COUNT);
            yield return FindNextRewardSprite();
        }

        IEnumerator NoticePopupChore(DialogOptions options = DialogOptions.AutoClose)
        {
            PrefabDialog dialog = null;
            // Only these two event ids get the dialog with reward boxes; every other id gets the
            // plain info dialog with just the timer.
            if (TailorClassEventId == "tailorClassEvent021" || TailorClassEventId == "tailorClassEvent023")
            {
                dialog = PrefabDialog.Show("UI/HappyEasterInfoDialog", options | DialogOptions.CancelWhenTouchOutside);
                TextExForLocalize.SetText(dialog.Tr.FindChildByPath<Text>("Frame/Timer/Time"), GetCurrentEventRemainTime());

                // Reward boxes are filled only after the dialog has finished opening.
                yield return dialog.WaitForOpening();

                for (int i = 0; i < 3; i++)
                {
                    var rewardBox = dialog.Tr.FindChildByPath<Transform>($"RewardBox_{i}");
                    var on = rewardBox.FindChildByPath<Transform>("On");
                    var off = rewardBox.FindChildByPath<Transform>("Off");
                    var text = rewardBox.FindChildByPath<Text>("Text");

                    // Boxes 0, 1 and 2 show thresholds 2, 6 and 12. On stays visible until the
                    // threshold is reached, then Off shows instead; with 6 wins, boxes 0 and 1
                    // show Off and box 2 shows On.
                    int witCount = RewardIndexToWinCount(i + 1);
                    on.SetActive(TailorClassWinCount < witCount);
                    off.SetActive(witCount <= TailorClassWinCount);
                    TextExForLocalize.SetLocalizedFormatText(text, "desc_countWin01", witCount);

                    if (on.GetActiveSelf())
                    {
                        var item = EventRewardDB.Get(TailorClassEventId, EVENT_TYPE, i + 1);

                        if (item.CostumeItems != null && 0 < item.CostumeItems.Count)
                        {
                            var image = on.FindChildByPath<Image>("Costume");
                            // The thumbnail loads in a separate chore that is not awaited, so the
                            // dialog carries on while the images arrive.
                            Chore.Execute<Image, CostumeItem>(SetCostumeChore, image, item.CostumeItems[0]);
                        }
                    }
                }
            }
            else
            {
                dialog = PrefabDialog.Show("UI/TailoringClassInfoDialog", options | DialogOptions.CancelWhenTouchOutside);
                TextExForLocalize.SetText(dialog.Tr.FindChildByPath<Text>("Frame/Timer/Time"), GetCurrentEventRemainTime());
            }
            yield return dialog.WaitForClose();
        }

        IEnumerator SetCostumeChore(Image image, CostumeItem costumeItem)
        {
            // The image stays hidden until a sprite arrives, so a failed request leaves it hidden.
            image.SetActive(false);
            var req = new CostumeThumbnailModule.ThumbnailRequest
            {
                Item = costumeItem,

            };
            yield return WaitFor.Reply(req);

            // The null check covers the image being destroyed with its dialog while the request
            // was pending.
            if (req.Success && image != null)
            {
                image.sprite = req.Sprite;
                image.SetActive(true);
            }
        }

        IEnumerator FindNextRewardSprite()
        {
            // Releases the previous preview's texture before requesting a new one, since the
            // request below skips caching and forces a re-render.
            if (NextRewardSprite)
            {
                UnityEngine.Object.Destroy(NextRewardSprite.texture);
                NextRewardSprite = null;
            }   

            if (TailorClassEventId.IsNotNullOrEmpty())
            {
                // Adjust -1 picks the reward that the next win would grant, e.g. with 5 wins index
                // 2, the 6-win reward; otherwise no preview is set.
                var index = WinCountToRewardIndex(-1);
                if (index != 0)
                {
                    var reward = EventRewardDB.Get(TailorClassEventId, EVENT_TYPE, index);
                    if (reward.CostumeItems != null && 0 < reward.CostumeItems.Count)
                    {
                        var req = new CostumeThumbnailModule.ThumbnailRequest()
                        {
                            Item = reward.CostumeItems[0],
                            Rerendering = true,
                            WithoutCaching = true
                        };
                        yield return WaitFor.Reply(req);

                        if (req.Success && req.Sprite)
                            NextRewardSprite = req.Sprite;
                    }
                }
            }
        }

        /// <summary>
        /// Lowest stage number at which IsEventOn can return true.
        /// </summary>
        public const int EVENT_OPEN_STAGE = 23;

        public const int MIN_WIN_COUNT = 0;
        /// <summary>
        /// The win cap equals REWARD_6_WIN_COUNT, so the last reward also clears the event.
        /// </summary>
        public const int MAX_WIN_COUNT = 12;

        /// <summary>
        /// Win counts for reward indexes 1, 2 and 3.
        /// </summary>
        public const int REWARD_4_WIN_COUNT = 2;
        public const int REWARD_5_WIN_COUNT = 6;
        public const int REWARD_6_WIN_COUNT = 12;
    }
}
