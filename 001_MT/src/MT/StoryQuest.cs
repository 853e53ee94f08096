/*
 * Tracks story-quest progress as a chapter number, an episode number and two dictionaries of quest
 * records (completed in this episode, currently open), loaded from and saved back to StoryStorage.
 * StoryQuestDB supplies the per-episode quest tables. Unlocking runs in two phases:
 * UpdateUnlockableQuestImpl fills NewUnlockableQuests and sets pending flags, then
 * UpdateCurrentQuestImpl moves those quests into CurrentQuests, advances the episode or chapter
 * when flagged, and saves; the coroutine path plays unlock cutscenes between the two phases.
 * ClearQuest plays a quest's clear cutscenes, spends stars and moves the quest from open to
 * completed. Town cutscenes are filtered by their quest conditions and a seen list, then played in
 * order, and each one's completion callback records it and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MT
{
    public class StoryQuest : Module
    {
        /// <summary>
        /// Used only to persist StoryStorage through SaveNow; the story state itself is read and
        /// written through the static StoryStorage.
        /// </summary>
        [Injection] private StorageModule<StoryStorage>       storyStorageModule;
        [Injection] private SyncReportModule                  syncModule;
        [Injection] private TownCutscene                      townCutscene;
        [Injection] private WorldMapModule                    worldMapModule;
        [Injection] private TownModule                        townModule;
        [Injection] private CharacterViewModule               characterViewModule;
        /// <summary>
        /// Its sorting order is the base for the chapter-clear fireworks, which are drawn one layer
        /// above this canvas.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;

        /// <summary>
        /// Dispatching this runs Handler below, which either plays the first tutorial cutscene or
        /// runs the coroutine unlock pass.
        /// </summary>
        public class UpdateUnlockableQuestCall : MessageBase
        {
        }

        public const string CHAPTER_TITLE_FORMAT = "{0} {1}";
        /// <summary>
        /// Compared against the lowercased prefix PlayCutscene extracts from each id; ids with any
        /// other prefix are skipped without a failure message.
        /// </summary>
        private const  string TOWN_CUTSCENE_DATA_PREIFX = "tc";
        /// <summary>
        /// Played in place of the unlock pass while the town tutorial is at its FirstCutscene step.
        /// </summary>
        private const string FIRST_CUTSCENE_NAME = "tc_st01e01s00";

        /// <summary>
        /// The zoom is started without being awaited, and the dialog opens after
        /// CHAPTER_START_DIALOG_DELAY game seconds, so with 3.0 and 1.0 the dialog appears while
        /// the zoom is still running.
        /// </summary>
        private const float CHAPTER_START_CAMERA_ZOOM_DURATION      = 3.0f;
        private const float CHAPTER_START_DIALOG_DELAY              = 1.0f;
        
        /// <summary>
        /// 1-based; StoryQuestDB.Data[chapter - 1][CurrentEpisodeNumber - 1] is this episode's
        /// quest table. Saved as StoryStorage.CurrentDayNumber.
        /// </summary>
        public int CurrentEpisodeNumber { get; private set; }
        /// <summary>
        /// 1-based; saved as StoryStorage.CurrentAreaNumber, and Data[CurrentChapterNumber - 1] is
        /// the list of this chapter's episodes.
        /// </summary>
        public int CurrentChapterNumber { get; private set; }
        
        /// <summary>
        /// Holds only quests finished in the current episode, keyed by quest id; it is cleared
        /// whenever the episode advances.
        /// </summary>
        public Dictionary<string, StoryQuestDB.QuestData> CompletedEpisodeQuests { get; private set; }
        /// <summary>
        /// Unlocked but not yet cleared quests; ClearQuestImpl moves entries from here into
        /// CompletedEpisodeQuests.
        /// </summary>
        public Dictionary<string, StoryQuestDB.QuestData> CurrentQuests           { get; private set; }
        /// <summary>
        /// Scratch list filled by UpdateUnlockableQuestImpl and consumed by UpdateCurrentQuestImpl;
        /// it is never saved.
        /// </summary>
        public List<StoryQuestDB.QuestData>               NewUnlockableQuests     { get; private set; }
        
        public override void OnRegistered()
        {
            // LoadFromStorage indexes StoryQuestDB with the stored numbers and ids, so stored
            // values that no longer fit the tables are first reset to chapter 1, episode 1 with
            // empty lists and saved.
            if (!ValidateStoryQuestDataInStorage())
            {
                Debug.LogWarning("올바르지 않은 Story관련 데이터가 존재합니다. 초기화가 필요합니다.");
                StoryStorage.CurrentAreaNumber = 1;
                StoryStorage.CurrentDayNumber = 1;
                StoryStorage.CompletedDayQuests.Clear();
                StoryStorage.CurrentQuests.Clear();
                storyStorageModule.SaveNow();
            }
            
            // Must run after the reset so the dictionaries are built from storage that passed
            // validation.
            LoadFromStorage();
        }

        public override void OnUnregistering()
        {
            CompletedEpisodeQuests.Clear();
            CurrentQuests.Clear();
            NewUnlockableQuests.Clear();
        }
        
        /// <summary>
        /// Runs under the SingleRebootManaged chore scheme. During the FirstCutscene tutorial step
        /// it plays that cutscene and dispatches completed or failed; otherwise it runs the
        /// coroutine unlock pass.
        /// </summary>
        [Handler(ChoreScheme.SingleRebootManaged)]
        private IEnumerator Handler(UpdateUnlockableQuestCall call)
        {
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.FirstCutscene)
            {
                var chore = townCutscene.Play(FIRST_CUTSCENE_NAME, true, true, false, true);
                // A null chore means the cutscene could not start: listeners get
                // PlayCutsceneFailed and the status reset at the end is skipped.
                if (chore == null)
                {
                    new PlayCutsceneFailed { CutsceneId = FIRST_CUTSCENE_NAME }.Dispatch();
                    yield break;
                }
                yield return chore;
                new PlayCutsceneCompleted { CutsceneId = FIRST_CUTSCENE_NAME }.Dispatch();
            }
            else
            {
                // Yielding the nested coroutine makes the status reset below wait for the unlock
                // cutscenes and the quest commit.
                yield return UpdateUnlockableQuest();
            }

            // StarTrackMode도 다 끝난 다음에 해야해서 여기서 해줌
            // 여기서 안해주면 퀘스트 보상으로 받은 별 갯수 추적하는 동작을 보여줄 수 없음
            new PlayerStatus.SetVisibleCall {VisibleStatus = StatusType.Default}.Dispatch();
        }

        #region DevCommands
        
        [DevCommand("MT Progress", "스토리 퀘스트 초기화")]
        private void Dev_ResetStoryQuest()
        {
            // In-memory state is cleared only while the app is in the Town state, but StoryStorage
            // and the BasicStorage fields below are reset and saved in every state.
            var query = new AppStateModule.StateQuery();
            if (query.Query() && query.State == AppStateModule.State.Town)
            {
                InitializeStory();
            }
            StorageModule.MakeDefault<StoryStorage>();
            StorageModule.SaveNow<StoryStorage>();
            BasicStorage.LastVisitStoryId = "JamieHouse";
            BasicStorage.CharacterArrangementInfo.Clear();
            StorageModule.SaveNow<BasicStorage>();
        }
        
        [DevCommand("MT Progress", "퀘스트 진척도 변경하기")]
        private void Dev_ChangeQuestProgress()
        {
            Chore.Execute(Dev_ChangeQuestProgressChore);
        }

        /// <summary>
        /// Asks for a quest id and jumps progress to it: the quest's chapter and episode become
        /// current, every quest reachable through its UnlockCondition chain is marked completed,
        /// and it becomes the only open quest. A cancelled, empty or unknown id changes nothing.
        /// </summary>
        private IEnumerator Dev_ChangeQuestProgressChore()
        {
            var dialog = InputDialog.Show("Quest Progress", "변경할 퀘스트 입력", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            
            if (!dialog.IsConfirmed || string.IsNullOrEmpty(dialog.Input)) yield break;

            string questId = dialog.Input;
            if (!StoryQuestDB.DictionaryData.ContainsKey(questId)) yield break;

            // Declared as null first so the lambda can call itself. It walks prerequisites depth
            // first and adds each one after its own prerequisites; an id missing from
            // DictionaryData ends that branch. E.g., if C needs B and B needs A, addPrevQuest(C)
            // adds A, then B.
            Action<string> addPrevQuest = null;
            addPrevQuest = qId =>
            {
                if (!StoryQuestDB.DictionaryData.ContainsKey(qId))
                    return;

                foreach (var uid in StoryQuestDB.DictionaryData[qId].UnlockCondition)
                {
                    addPrevQuest(uid);

                    if (!CompletedEpisodeQuests.ContainsKey(uid))
                    {
                        CompletedEpisodeQuests.Add(uid, StoryQuestDB.DictionaryData[uid]);
                    }
                }
            };

            var questData = StoryQuestDB.DictionaryData[questId];
            CurrentChapterNumber = questData.ChapterNum;
            CurrentEpisodeNumber = questData.EpisodeNum;

            // Cleared before the walk so that only the chosen quest's prerequisites end up
            // completed.
            CompletedEpisodeQuests.Clear();
            addPrevQuest(questId);

            CurrentQuests.Clear();
            CurrentQuests.Add(questId, StoryQuestDB.DictionaryData[questId]);

            NewUnlockableQuests.Clear();

            // Pending flags are dropped so a half-finished unlock pass cannot commit a stale
            // NewUnlockableQuests over the jumped state.
            needUpdateCurrentQuests = false;
            needUpdateCurrentEpisode = false;
            SaveToStorage();
        }
        #endregion

        public class PlayCutsceneCompleted : MessageBase
        {
            public string CutsceneId;
        }

        public class PlayCutsceneFailed : MessageBase
        {
            public string CutsceneId;
        }

        public class QuestCompleted : MessageBase
        {
            public string QuestId;
        }

        #region Public Methods
        /// <summary>
        /// Works in two passes: first it filters the ids down to town cutscenes allowed to play,
        /// then it plays the survivors in order. A town cutscene is kept only if each of its
        /// conditions is a completed quest of this episode or equals onClearQuestId, and it is not
        /// already in SeenCutscenes. onClearQuestId lets ClearQuest play a quest's cutscenes before
        /// that quest is marked completed. A rejected town cutscene dispatches PlayCutsceneFailed.
        /// </summary>
        public IEnumerator PlayCutscene(List<string> cutscenes, string onClearQuestId = null)
        {
            var cutsceneList = new List<string>();
            for (int i = 0; i < cutscenes.Count; i++)
            {
                string cutsceneId = cutscenes[i];
                // The prefix is the leading run of non-digits that is followed by an underscore
                // and more text; for tc_st01e01s00 the only split that fits is tc. Ids that do not
                // match are skipped.
                var match = new Regex(@"^(?<prefix>\D+)_.+$").Match(cutsceneId);
                if (!match.Success || !match.Groups["prefix"].Success)
                    continue;
                string prefix = match.Groups["prefix"].Value.ToLower();
                if (prefix == TOWN_CUTSCENE_DATA_PREIFX)
                {
                    bool isOkayToPlay = true;
                    // IdMap is indexed directly, so each id with the town prefix is expected to be
                    // present in TownCutsceneTable.
                    var conditions = GameDB.TownCutsceneTable.IdMap[cutsceneId].Condition;
                    foreach (var condition in conditions)
                    {
                        if (CompletedEpisodeQuests.ContainsKey(condition)) continue;
                        if (!onClearQuestId.IsNullOrEmpty() && condition == onClearQuestId) continue;
                        
                        isOkayToPlay = false;
                        break;
                    }
                    if (!isOkayToPlay || StoryStorage.SeenCutscenes.Find(x => x == cutsceneId) != null) 
                    {
                        new PlayCutsceneFailed { CutsceneId = cutsceneId }.Dispatch();
                        continue;
                    }
                    cutsceneList.Add(cutsceneId);
                }
            }
            
            for (int i = 0; i < cutsceneList.Count; i++)
            {
                string cutsceneId = cutsceneList[i];
                // isFirst and isLast are declared inside the loop body, so each callback captures
                // its own values. isLast also lets ProcessCutscenePlayed reset the town character
                // and camera once, after the final cutscene of the batch.
                bool isFirst = i == 0;
                bool isLast = i == cutsceneList.Count - 1; 
                var chore = townCutscene.Play(cutsceneId, isFirst, isLast, true, true, () => { ProcessCutscenePlayed(cutsceneId, isLast); });
                if (chore == null)
                {
                    new PlayCutsceneFailed { CutsceneId = cutsceneId }.Dispatch();
                    continue;
                }
                yield return chore;
            }
        }
        
        /// <summary>
        /// Order matters: the clear cutscenes play first with questId counted as a met condition,
        /// then star-track mode is switched on before UseStar(cost) is called, and only then is the
        /// quest moved to completed and saved.
        /// </summary>
        public IEnumerator ClearQuest(string questId, int cost)
        {
            var clearCutscenes = GetClearCutscenes(questId);
            yield return PlayCutscene(clearCutscenes, questId);
            
            var playerStatus = GameSystem.FindModule<PlayerStatus>();
            playerStatus.SetStarTrackMode(true, 0);
            
            syncModule.UseStar(cost);
            ClearQuestImpl(questId);
        }

        /// <summary>
        /// Coroutine form of UpdateQuest. When the first phase finds quests to unlock, it waits a
        /// frame, plays every new quest's unlock cutscenes in list order, commits them, and waits
        /// one more frame. Because the commit comes after the cutscenes, their conditions are
        /// checked against the completed set from before any episode advance.
        /// </summary>
        public IEnumerator UpdateUnlockableQuest()
        {
            if (UpdateUnlockableQuestImpl())
            {
                yield return null;

                yield return PlayCutscene(NewUnlockableQuests.SelectMany(x => GetUnlockCutscenes(x.Id)).ToList());
                
                UpdateCurrentQuestImpl();
                yield return null;
            }
        }

        /// <summary>
        /// Runs the same two phases as UpdateUnlockableQuest, without cutscenes or frame waits.
        /// </summary>
        public void UpdateQuest()
        {
            if (UpdateUnlockableQuestImpl())
            {
                UpdateCurrentQuestImpl();
            }
        }

        /// <summary>
        /// Compares counts only: the episode counts as cleared when the number of completed quests
        /// equals the size of the episode table. E.g., an episode of 5 quests with 5 completed
        /// returns true.
        /// </summary>
        public bool IsCurrentEpisodeCleared()
        {
            var episodeQuests = StoryQuestDB.Data[CurrentChapterNumber - 1][CurrentEpisodeNumber - 1];
            return CompletedEpisodeQuests.Count == episodeQuests.Count;
        }
        
        /// <summary>
        /// True only on the chapter's last episode with all of its quests done; for a chapter of 3
        /// episodes, that means episode 3 fully cleared.
        /// </summary>
        public bool IsCurrentChapterCleared()
        {
            bool allEpisodeCleared = StoryQuestDB.Data[CurrentChapterNumber - 1].Count == CurrentEpisodeNumber;
            bool currentEpisodeCleared = IsCurrentEpisodeCleared();
            return allEpisodeCleared && currentEpisodeCleared;
        }
        
        /// <summary>
        /// Always false in chapter 1, episode 1.
        /// </summary>
        public bool IsEpisodeFirstQuestCleared(string questId)
        {
            if (IsTutorialEpisode()) return false;
            return StoryQuestDB.DictionaryData[questId].IsEpisodeFirst && 
                   CompletedEpisodeQuests.ContainsKey(questId);
        }

        /// <summary>
        /// A chapter-first quest is an episode-first quest in episode 1 of chapter 2 or later, so
        /// this method combines that position check with the episode-first check.
        /// </summary>
        public bool IsChapterFirstQuestCleared(string questId)
        {
            if (IsTutorialEpisode()) return false;
            bool isChapterFirst = 2 <= CurrentChapterNumber && CurrentEpisodeNumber == 1;
            return isChapterFirst && IsEpisodeFirstQuestCleared(questId);
        }

        public bool HasEpisodeFirstQuest()
        {
            if (IsTutorialEpisode()) return false;
            foreach (var current in CurrentQuests)
            {
                if (StoryQuestDB.DictionaryData[current.Key].IsEpisodeFirst)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the 0-based position of questId in the mission's chain, or -1 with an error log
        /// when the chain is null or does not contain the quest.
        /// </summary>
        public int GetOrderOfChainedQuests(string questId, string missionId)
        {
            var chainedQuests = StoryQuestDB.ChainedData[missionId];
            if (chainedQuests == null)
            {
                Debug.LogError("존재하지 않는 MissionId입니다: " + missionId);
                return -1;
            }

            int index = chainedQuests.FindIndex(x => x.Id == questId);
            if (index == -1)
            {
                Debug.LogErrorFormat("MissionId({0})에 존재하지 않는 QuestId입니다: {1}", missionId, questId);
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Returns 0, with an error log, when the chain is null.
        /// </summary>
        public int GetTotalCountOfChainedQuests(string missionId)
        {
            var chainedQuests = StoryQuestDB.ChainedData[missionId];
            if (chainedQuests == null)
            {
                Debug.LogError("존재하지 않는 MissionId입니다: " + missionId);
                return 0;
            }

            return chainedQuests.Count;
        }

        /// <summary>
        /// Returns the id that follows questId in the chain, or null when the chain is null, the
        /// quest is absent or it is last. E.g., for the chain [a, b, c], b gives c and c gives
        /// null.
        /// </summary>
        public string GetNextQuestId(string questId, string missionId)
        {
            var chainedQuests = StoryQuestDB.ChainedData[missionId];
            if (chainedQuests == null)
            {
                Debug.LogError("존재하지 않는 MissionId입니다: " + missionId);
                return null;
            }

            int index = chainedQuests.FindIndex(x => x.Id == questId);
            if (index == -1)
            {
                Debug.LogErrorFormat("MissionId({0})에 존재하지 않는 QuestId입니다: {1}", missionId, questId);
                return null;
            }
            if (index == chainedQuests.Count - 1) return null;

            return chainedQuests[index + 1].Id;
        }

        public ClearRewardDB.RewardData GetClearReward(int chapterNumber, int episodeNumber)
        {
            // The 1-based numbers are checked against the table sizes before indexing. An
            // out-of-range pair, like an already received reward, yields a new empty RewardData
            // instead of table data.
            if (ClearRewardDB.Data.Count < chapterNumber || ClearRewardDB.Data[chapterNumber - 1].Count < episodeNumber)
            {
                Debug.LogWarning($"클리어 보상이 설정되어 있지 않습니다. Chapter: {chapterNumber}, Episode: {episodeNumber}");
                return new ClearRewardDB.RewardData();
            }

            var data = ClearRewardDB.Data[chapterNumber - 1][episodeNumber - 1];
            // GiveClearReward adds each granted reward id to ReceivedRewards, so after the first
            // grant this check returns the empty data.
            if (StoryStorage.ReceivedRewards.Contains(data.Id))
            {
                Debug.LogWarning("이미 받은 클리어 보상입니다. ID: " + data.Id);
                return new ClearRewardDB.RewardData();
            }

            return data;
        }

        /// <summary>
        /// The heart, coin and event ticket displays are pinned to their current values before the
        /// reward is granted, and tracking is turned back on only after the dialog closes; the
        /// Focus transition then runs.
        /// </summary>
        public IEnumerator ShowEpisodeClearDialog(ClearRewardDB.RewardData reward)
        {
            var heartStatus = EntitySystem.Get<HeartStatus>();
            heartStatus.SetTrackMode(false, heartStatus.HeartState);
            var coinStatus = EntitySystem.Get<CoinStatus>();
            coinStatus.SetTrackMode(false, coinStatus.CoinValue);
            var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
            eventTicketStatus.SetTrackMode(false, eventTicketStatus.EventTicketValue);

            // The reward is granted and saved before the dialog opens, not after it closes.
            GiveClearReward(reward);
            var dialog = EpisodeClearDialog.Show(reward, DialogOptions.AutoClose);
            yield return DialogEx.WaitForClosing(dialog);
            // This should be called after dialog is closed.
            heartStatus.SetTrackMode(true);
            coinStatus.SetTrackMode(true);
            eventTicketStatus.SetTrackMode(true);

            yield return TransitionManager.TransitionOn(TransitionType.Focus); // Close Anim
        }

        /// <summary>
        /// If a transition is already on, the dialog is shown directly and the transition is turned
        /// off once the dialog reports it has opened; otherwise a Focus transition wraps the Show
        /// call. Fireworks run as a separate chore while this waits for the cancel message, and
        /// they are cleaned up after the closing transition.
        /// </summary>
        public IEnumerator ShowChapterClearDialog(int chapterNumber)
        {
            var chapterData = GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == chapterNumber);
            // A chapter number with no ChapterTable row shows nothing.
            if (chapterData == null) yield break;

            if (TransitionManager.OnTransition)
            {
                ChapterClearDialog.Show(chapterData.Id);
                yield return WaitFor.Message<ChapterClearDialog.DialogOpened>(null);
                TransitionManager.TransitionOff();
            }
            else
            {
                yield return TransitionManager.PlayTransition<ChapterClearDialog.DialogOpened>(
                TransitionType.Focus,
                () =>
                {
                    ChapterClearDialog.Show(chapterData.Id);
                });
            }

            var fireworks = Chore.Execute(ChapterClearFireworks);

            yield return WaitFor.Message<ChapterClearDialog.DialogCanceled>(null);
            yield return TransitionManager.PlayTransition<ChapterClearDialog.DialogClosed>(TransitionType.Focus);
            Smart.Cleanup(ref fireworks);
        }

        /// <summary>
        /// Plays two one-shot fireworks, left then right, 0.3 seconds apart after a 0.5 second
        /// delay. Each is drawn one sorting layer above the dialog canvas, and the sound plays only
        /// when the effect was created.
        /// </summary>
        public IEnumerator ChapterClearFireworks()
        {
            yield return WaitFor.Seconds(0.5f);

            string fireName = "FX/Prefab/FX_stageclear_firework_01";
            FXPlayer fireFx = FXPlayer.PlayOneShot(fireName, new Vector3(-330f, 120f), 2f, "UIRoot/DialogCanvas");
            if (fireFx != null)
            {
                fireFx.SetSortingOrder(dialogCanvas.sortingOrder + 1);
                SoundModule.PlaySound("Effect_FireworkExplode");
            }
            yield return WaitFor.Seconds(0.3f);
            fireFx = FXPlayer.PlayOneShot(fireName, new Vector3(330f, 120f), 2f, "UIRoot/DialogCanvas");
            if (fireFx != null)
            {
                fireFx.SetSortingOrder(dialogCanvas.sortingOrder + 1);
                SoundModule.PlaySound("Effect_FireworkExplode");
            }
        }

        public IEnumerator ShowEpisodeStartDialog()
        {
            var dialog = EpisodeStartDialog.Show(DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
        }

        /// <summary>
        /// Blocks the town canvas, unlocks the chapter's start region and moves the world map
        /// there, starts a zoom to the maximum camera size, and shows the title dialog after the
        /// delay. The two early exits happen before the block is set, so they leave it untouched.
        /// </summary>
        public IEnumerator ShowChapterStartDialog()
        {
            var chapterData = GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == CurrentChapterNumber);
            if (chapterData == null) yield break;

            TownCameraController cameraController = GameSystem.FindModule<TownCameraController>();
            if (cameraController == null) yield break;

            TownCanvasController.SetBlockStatus(true);

            UnlockRegion(chapterData.StartRegionId);

            yield return worldMapModule.ChangeTo(chapterData.StartRegionId);

            cameraController.ZoomInOutCamera(cameraController.MaxCameraSize, CHAPTER_START_CAMERA_ZOOM_DURATION, Easing.SineIn);

            yield return WaitFor.GameSeconds(CHAPTER_START_DIALOG_DELAY);

            var dialog = ChapterStartDialog.Show(I18N.GetText(chapterData.Title), chapterData.ChapterNum, DialogOptions.AutoClose | DialogOptions.NoBackground);
            yield return DialogEx.WaitForClose(dialog);

            TownCanvasController.SetBlockStatus(false);
        }

        /// <summary>
        /// Returns a percentage. The tutorial episode uses a fixed table keyed by completed count
        /// (1 gives 30, 8 gives 100, any other count gives 0). Other episodes divide the completed
        /// cost by the total episode cost, leave episode-first quests out of both sums, and round
        /// up; e.g., completed costs 3 and 4 out of 3, 4 and 5 give ceil(7 / 12 * 100) = 59.
        /// </summary>
        public int GetEpisodeProgress()
        {
            var episodeQuests = StoryQuestDB.Data[CurrentChapterNumber - 1][CurrentEpisodeNumber - 1];
            if (IsTutorialEpisode())
            {
                switch (CompletedEpisodeQuests.Count)
                {
                    case 1:
                        return 30;
                    case 2:
                        return 45;
                    case 3:
                        return 60;
                    case 4:
                        return 70;
                    case 5:
                        return 80;
                    case 6:
                        return 90;
                    case 7:
                        return 95;
                    case 8:
                        return 100;
                    default:
                        return 0;
                }
            }
            else
            {
                // With no completed quests it returns 100; GetEpisodeText and GetChapterText
                // likewise show the previous episode in that state.
                if (CompletedEpisodeQuests.Count == 0) return 100;
                int sumOfCompletedQuestCost = CalcSumOfQuestCost(CompletedEpisodeQuests.Keys.ToList());
                int sumOfEpisodeQuestCost = CalcSumOfQuestCost(episodeQuests.Keys.ToList());
                return (int) Mathf.Ceil((float) sumOfCompletedQuestCost / (float) sumOfEpisodeQuestCost * 100f);
            }
        }

        /// <summary>
        /// The episode number fills {0} in format. When nothing in the current episode is completed
        /// yet, the previous episode's number is used; e.g., at chapter 2, episode 1 with no
        /// completions, and with chapter 1 holding 4 episodes, {0} becomes 4.
        /// </summary>
        public string GetEpisodeText(string format)
        {
            var episode = CurrentEpisodeNumber;
            if (GetPrevChapterAndEpisode(out _, out var prevEpisode) && CompletedEpisodeQuests.Count == 0)
            {
                episode = prevEpisode;
            }
            return string.Format(format, episode);
        }
        
        /// <summary>
        /// Fills CHAPTER_TITLE_FORMAT with the localized chapter_name pattern applied to the
        /// chapter number, followed by the localized title, or returns an empty string when the
        /// chapter row is missing. It steps back to the previous chapter under the same
        /// zero-completed rule as GetEpisodeText.
        /// </summary>
        public string GetChapterText()
        {
            var chapter = CurrentChapterNumber;
            if (GetPrevChapterAndEpisode(out var prevChapter, out _) && CompletedEpisodeQuests.Count == 0)
            {
                chapter = prevChapter;
            }
            var chapterData = GameDB.ChapterTable.Rows.Find(x => x.ChapterNum == chapter);
            return chapterData != null ? string.Format(CHAPTER_TITLE_FORMAT, string.Format(I18N.GetText("chapter_name"), chapterData.ChapterNum), I18N.GetText(chapterData.Title)) : string.Empty;
        }

        /// <summary>
        /// Both outputs start at the current position. At chapter 1, episode 1 it returns false and
        /// leaves them there. Otherwise it steps back one episode, wrapping to the last episode of
        /// the previous chapter; e.g., chapter 3, episode 1 gives chapter 2 and that chapter's
        /// episode count.
        /// </summary>
        public bool GetPrevChapterAndEpisode(out int prevChapterNumber, out int prevEpisodeNumber)
        {
            prevChapterNumber = CurrentChapterNumber;
            prevEpisodeNumber = CurrentEpisodeNumber;

            if (IsTutorialEpisode()) return false;

            if (1 < CurrentEpisodeNumber)
            {
                prevEpisodeNumber--;
            }
            else
            {
                if (CurrentChapterNumber == 1) return false;
                prevChapterNumber--;
                prevEpisodeNumber = StoryQuestDB.Data[prevChapterNumber - 1].Count;
            }

            return true;
        }

        /// <summary>
        /// Steps forward one episode, wrapping to episode 1 of the next chapter after a chapter's
        /// last episode. At the final episode of the final chapter it returns false with the
        /// outputs unchanged. E.g., at episode 3 of a 3-episode chapter 1 it gives chapter 2,
        /// episode 1.
        /// </summary>
        public bool GetNextChapterAndEpisode(out int nextChapterNumber, out int nextEpisodeNumber)
        {
            nextChapterNumber = CurrentChapterNumber;
            nextEpisodeNumber = CurrentEpisodeNumber;
            if (StoryQuestDB.Data[CurrentChapterNumber - 1].Count <= CurrentEpisodeNumber)
            {
                if (CurrentChapterNumber == StoryQuestDB.Data.Count) return false;

                nextChapterNumber++;
                nextEpisodeNumber = 1;
            }
            else
            {
                nextEpisodeNumber++;
            }

            return true;
        }

        public List<string> GetClearCutscenes(string questId)
        {
            return StoryQuestDB.DictionaryData[questId].ClearCutscene;
        }

        public List<string> GetUnlockCutscenes(string questId)
        {
            return StoryQuestDB.DictionaryData[questId].UnlockCutscene;
        }

        /// <summary>
        /// Adds the id to StoryStorage.UnlockedEpisodes and saves, but only when the id exists in
        /// RegionTable and CheckRegionUnlocked reports it as still locked.
        /// </summary>
        public void UnlockRegion(string regionId)
        {
            if (!GameDB.RegionTable.Rows.Exists(x => x.Id == regionId))
            {
                return;
            }
            else if (StoryStorage.CheckRegionUnlocked(regionId))
            {
                return;
            }

            StoryStorage.UnlockedEpisodes.Add(regionId);
            storyStorageModule.SaveNow();
        }

        /// <summary>
        /// Looks only at the current episode's completed quests, so it becomes true once a quest
        /// flagged IsFinal is cleared in this episode.
        /// </summary>
        public bool IsFinalQuestCleared()
        {
            foreach (var pair in CompletedEpisodeQuests)
            {
                if (pair.Value.IsFinal) return true;
            }
            return false;
        }

        /// <summary>
        /// True when a final quest has been cleared and no quest remains open.
        /// </summary>
        public bool IsAllQuestCleared()
        {
            return IsFinalQuestCleared() && CurrentQuests.Count == 0;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the stored 1-based area and day against the StoryQuestDB sizes, and checks that
        /// every stored completed or open id belongs to that episode's table. These are the lookups
        /// LoadFromStorage performs.
        /// </summary>
        private bool ValidateStoryQuestDataInStorage()
        {
            if (StoryQuestDB.Data.Count < StoryStorage.CurrentAreaNumber)
                return false;

            if (StoryQuestDB.Data[StoryStorage.CurrentAreaNumber - 1].Count < StoryStorage.CurrentDayNumber)
                return false;

            var episodeQuests = StoryQuestDB.Data[StoryStorage.CurrentAreaNumber - 1][StoryStorage.CurrentDayNumber - 1];
            foreach (var result in StoryStorage.CompletedDayQuests)
            {
                if (!episodeQuests.ContainsKey(result))
                    return false;
            }

            foreach (var current in StoryStorage.CurrentQuests)
            {
                if (!episodeQuests.ContainsKey(current))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Set by UpdateUnlockableQuestImpl when NewUnlockableQuests is ready to commit, and
        /// cleared by UpdateCurrentQuestImpl or the quest-progress dev command. While it is set,
        /// the first phase returns true without recomputing anything.
        /// </summary>
        private bool needUpdateCurrentQuests;
        /// <summary>
        /// Set when the new quests come from the next episode; it tells UpdateCurrentQuestImpl to
        /// advance the episode and chapter after adding them.
        /// </summary>
        private bool needUpdateCurrentEpisode;
        /// <summary>
        /// Returns true when there is something to commit. It collects this episode's quests that
        /// are neither open nor completed and whose UnlockCondition quests are all completed. If
        /// none qualify and none are open, it checks the next episode's quests against the same
        /// completed set and flags an episode change.
        /// </summary>
        private bool UpdateUnlockableQuestImpl()
        {
            if (needUpdateCurrentQuests) return true;

            NewUnlockableQuests.Clear();

            // Once a final quest is cleared, nothing further unlocks and NewUnlockableQuests stays
            // empty.
            if (IsFinalQuestCleared()) return false;
            
            var episodeQuests = StoryQuestDB.Data[CurrentChapterNumber - 1][CurrentEpisodeNumber - 1];
            foreach (var quest in episodeQuests)
            {
                if (IsQuestUnlockable(quest.Key))
                {
                    NewUnlockableQuests.Add(quest.Value);
                }
            }
            
            // Process NewEpisode
            if (NewUnlockableQuests.Count == 0 && CurrentQuests.Count == 0)
            {
                if (GetNextChapterAndEpisode(out var nextChapterNumber, out var nextEpisodeNumber))
                {
                    var nextEpisodeQuests = StoryQuestDB.Data[nextChapterNumber - 1][nextEpisodeNumber - 1];
                    foreach (var quest in nextEpisodeQuests)
                    {
                        // Conditions are still checked against the current episode's completed
                        // quests, because the episode has not advanced yet.
                        if (IsQuestUnlockable(quest.Key, nextChapterNumber, nextEpisodeNumber))
                        {
                            NewUnlockableQuests.Add(quest.Value);
                        }
                    }
                    
                    needUpdateCurrentEpisode = true;
                }
            }
            
            if (NewUnlockableQuests.Count == 0) return false;
            needUpdateCurrentQuests = true;
            return true;
        }

        /// <summary>
        /// Commit phase; it does nothing unless the first phase left work pending. It adds the new
        /// quests to CurrentQuests, then advances the episode if flagged, which clears the
        /// completed quests but keeps the open ones just added, and finally saves.
        /// </summary>
        private void UpdateCurrentQuestImpl()
        {
            if (!needUpdateCurrentQuests) return;
            
            foreach (var quest in NewUnlockableQuests)
            {
                // The first phase picks only quests that are not already open, so these ids are
                // new to the dictionary.
                CurrentQuests.Add(quest.Id, quest);
            }

            if (needUpdateCurrentEpisode)
            {
                ProcessCompleteCurrentEpisode();
                needUpdateCurrentEpisode = false;
            }

            SaveToStorage();
            needUpdateCurrentQuests = false;
        }

        /// <summary>
        /// Only an open quest can be cleared; any other id logs an error and changes nothing. The
        /// record moves to completed and is saved before QuestCompleted and the menu update are
        /// dispatched.
        /// </summary>
        private void ClearQuestImpl(string questId)
        {
            if (!CurrentQuests.ContainsKey(questId))
            {
                Debug.LogError("CurrentQuests에 존재하지 않는 퀘스트를 클리어하려고 시도함");
                return;
            }

            var questData = CurrentQuests[questId];
            CurrentQuests.Remove(questId);
            CompletedEpisodeQuests.Add(questId, questData);

            SaveToStorage();
            
            new QuestCompleted { QuestId = questId }.Dispatch();
            new StoryQuestMenu.UpdateCall().Dispatch();
        }

        private bool IsQuestUnlockable(string questId)
        {
            return IsQuestUnlockable(questId, CurrentChapterNumber, CurrentEpisodeNumber);
        }
        
        /// <summary>
        /// A quest qualifies when it is neither completed nor open and each of its UnlockCondition
        /// ids is completed. A condition missing from the target episode's table is logged, but it
        /// is still checked against the completed set.
        /// </summary>
        private bool IsQuestUnlockable(string questId, int targetChapter, int targetEpisode)
        {
            bool result = false;

            if (!CompletedEpisodeQuests.ContainsKey(questId) && !CurrentQuests.ContainsKey(questId))
            {
                result = true;
                var episodeQuests = StoryQuestDB.Data[targetChapter - 1][targetEpisode - 1];
                foreach (var final in episodeQuests[questId].UnlockCondition)
                {
                    if (!episodeQuests.ContainsKey(final))
                    {
                        Debug.LogError("유효하지 않은 UnlockCondition 존재, ID: " + final);
                    }

                    if (!CompletedEpisodeQuests.ContainsKey(final))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves to the position given by GetNextChapterAndEpisode and does nothing at the final
        /// episode. The episode is set and the completed quests are cleared first; the chapter
        /// number changes only when the step wrapped to a new chapter.
        /// </summary>
        private void ProcessCompleteCurrentEpisode()
        {
            if (!GetNextChapterAndEpisode(out var nextChapterNumber, out var nextEpisodeNumber))
            {
                return;
            }
            
            ProcessNewEpisode(nextEpisodeNumber);
            
            if (CurrentChapterNumber != nextChapterNumber)
            {
                ProcessNewChapter(nextChapterNumber);
            }
        }

        /// <summary>
        /// Returns early when the reward has no Id. Coins and stackable items go out in one
        /// GainStoryReward call when there are any. The id is recorded and saved even when no items
        /// were given, so GetClearReward will not return this reward again.
        /// </summary>
        private void GiveClearReward(ClearRewardDB.RewardData reward)
        {
            if (reward.Id.IsNullOrEmpty()) return;

            var items = new List<ServerItem>();
            if (0 < reward.Coin)
            {
                items.Add(ServerItem.NewCoin(reward.Coin));
            }

            if (0 < reward.Item.Count)
            {
                foreach (var data in reward.Item)
                {
                    items.Add(ServerItem.NewStackable(data.Type, data.Count));
                }
            }

            if (0 < items.Count)
            {
                syncModule.GainStoryReward(reward.Id, items);
            }

            StoryStorage.ReceivedRewards.Add(reward.Id);
            storyStorageModule.SaveNow();
        }

        private void ProcessNewEpisode(int newEpisodeNumber)
        {
            CurrentEpisodeNumber = newEpisodeNumber;
            CompletedEpisodeQuests.Clear();
        }

        private void ProcessNewChapter(int newChapterNumber)
        {
            CurrentChapterNumber = newChapterNumber;
        }

        /// <summary>
        /// Resets memory only; StoryStorage is left as it is.
        /// </summary>
        private void InitializeStory()
        {
            CurrentChapterNumber = 1;
            CurrentEpisodeNumber = 1;
            CompletedEpisodeQuests.Clear();
            CurrentQuests.Clear();
            NewUnlockableQuests.Clear();
        }

        /// <summary>
        /// Storage holds only ids, and each record is looked up in the stored episode's table. This
        /// relies on validation, or the reset in OnRegistered, having run first.
        /// </summary>
        private void LoadFromStorage()
        {
            CurrentChapterNumber = StoryStorage.CurrentAreaNumber;
            CurrentEpisodeNumber = StoryStorage.CurrentDayNumber;
            var episodeQuests = StoryQuestDB.Data[CurrentChapterNumber - 1][CurrentEpisodeNumber - 1];
            CompletedEpisodeQuests = StoryStorage.CompletedDayQuests
                .ToDictionary(x => x, x => episodeQuests[x]);
            CurrentQuests = StoryStorage.CurrentQuests
                .ToDictionary(x => x, x => episodeQuests[x]);
            NewUnlockableQuests = new List<StoryQuestDB.QuestData>();
        }

        /// <summary>
        /// Writes both numbers, replaces the stored id lists with the dictionaries' keys, and saves
        /// immediately.
        /// </summary>
        private void SaveToStorage()
        {
            StoryStorage.CurrentAreaNumber = CurrentChapterNumber;
            StoryStorage.CurrentDayNumber = CurrentEpisodeNumber;
            StoryStorage.CompletedDayQuests.CopyFrom(CompletedEpisodeQuests.Keys);
            StoryStorage.CurrentQuests.CopyFrom(CurrentQuests.Keys);
            storyStorageModule.SaveNow();
        }

        /// <summary>
        /// Completion callback for each played cutscene. It applies wardrobe reserves, refreshes
        /// character parts, marks the cutscene as seen and saves so PlayCutscene skips it later,
        /// and saves arrangement info for each character the cutscene places. After the last
        /// cutscene of a batch it also resets the town character and camera, then it dispatches
        /// PlayCutsceneCompleted.
        /// </summary>
        private void ProcessCutscenePlayed(string cutsceneId, bool isLast)
        {
            var wardrobe = GameSystem.FindModule<WardrobeModule>();
            if (wardrobe != null)
            {
                wardrobe.ExecuteReserves();
            }
            else
            {
                Debug.LogError("WardrobeModule not found");
            }

            var chars = characterViewModule.GetCharacters();
            foreach (var character in chars)
            {
                character.UpdateCharacterParts();
            }

            StoryStorage.SeenCutscenes.Add(cutsceneId);
            storyStorageModule.SaveNow();

            // 컷신에 등장했으니까 저장
            foreach (var character in GameDB.TownCutsceneTable.IdMap[cutsceneId].CharacterArrangement)
            {
                CharacterViewModule.SaveCharacterArrangementInfo(character);
            }

            if (isLast)
            {
                townModule.ReapplyCurrentTownCharacter();
                TownCameraController.FocusDefaultCharacterInstantly();
            }
            
            new PlayCutsceneCompleted { CutsceneId = cutsceneId }.Dispatch();
        }

        /// <summary>
        /// Chapter 1, episode 1 is the tutorial; the progress, first-quest and previous-episode
        /// methods all treat it as a special case.
        /// </summary>
        private bool IsTutorialEpisode()
        {
            return CurrentChapterNumber == 1 && CurrentEpisodeNumber == 1;
        }

        /// <summary>
        /// Sums Cost over the given ids and skips episode-first quests unless includeEpisodeFirst
        /// is true. E.g., costs 2 (episode-first), 3 and 5 give 8 by default and 10 with the flag.
        /// </summary>
        private int CalcSumOfQuestCost(List<string> questIds, bool includeEpisodeFirst = false)
        {
            int sum = 0;
            foreach (var questId in questIds)
            {
                if (!includeEpisodeFirst)
                {
                    if (StoryQuestDB.DictionaryData[questId].IsEpisodeFirst)
                    {
                        continue;
                    }
                }
                
                sum += StoryQuestDB.DictionaryData[questId].Cost;
            }

            return sum;
        }
        #endregion
    }
}
