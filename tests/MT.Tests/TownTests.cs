using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    // A town cutscene played through TownCutscene, tapped through the scene's cutscene canvas the way the game's
    // buttons send clicks (InputAssistant under the canvas's UIEventPrefix). The canvas and its buttons are blank
    // stand-ins for the scene's UIRoot/CutsceneCanvas, off as in the scene; the cutscene file is written by the
    // test: one sound after a long delay.
    [Collection("GameSystem")]
    public class TownTests
    {
        [Fact]
        public void CutsceneShowsItsCanvasAndEndsOnATapOfItsSkipButton()
        {
            GameSystem.Initialize();
            var dataPath = Application.dataPath;
            var dir = Path.Combine(Path.GetTempPath(), "mt-town-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Resources/Cutscene/TownCutscene"));
            File.WriteAllText(Path.Combine(dir, "Resources/Cutscene/TownCutscene/TapTest.json"),
                "{\"Actions\":[{\"Type\":\"Sound\",\"SoundName\":\"Tap\",\"Repeat\":1,\"Timing\":\"Sequential\",\"Delay\":600.0}]}");
            Application.dataPath = dir;
            Model.GameDB.TownCutsceneTable.IdMap["tap_test"] = new Model.TownCutsceneRow { Id = "tap_test", File = "TapTest" };

            var root = CutsceneCanvas();
            var canvas = root.transform.Find("CutsceneCanvas").gameObject;
            var skip = canvas.transform.Find("SkipButton").gameObject;

            var cutscene = new TownCutscene();
            GameSystem.RegisterModule(cutscene, ModulePriority.Default);
            try
            {
                var chore = cutscene.Play("tap_test", true, true, true, false);
                RunFrames(3);
                Assert.True(cutscene.IsOnPlaying());
                Assert.True(canvas.activeSelf);
                Assert.True(skip.activeSelf);

                skip.GetComponent<Button>().onClick.Invoke();
                RunFrames(3);
                Assert.False(chore.IsExecuting);
                Assert.False(cutscene.IsOnPlaying());
                Assert.False(canvas.activeSelf);
            }
            finally
            {
                GameSystem.UnregisterModule(cutscene);
                UnityEngine.Object.DestroyImmediate(root);
                Model.GameDB.TownCutsceneTable.IdMap.Remove("tap_test");
                Application.dataPath = dataPath;
                Directory.Delete(dir, true);
            }
        }

        // A new player's town visit after clearing Stage0001 (the clear reported as the stage's success scenario does),
        // with the Town state's modules registered as AppStateModule does: the quest update TownModule sends once its map
        // has loaded takes in Quest0101_1 and plays its unlock cutscene tc_st01e01s01, and the tutorial hands over from
        // SecondCutscene to the first quest.
        [Fact]
        public void SecondVisitPlaysTheUnlockCutsceneAndTheTutorialHandsOver()
        {
            Time.captureDeltaTime = 1 / 60f;
            StartTests.BootWithoutCanvasModules();
            StorageModule.MakeDefault<Model.StoryStorage>();
            var stage = new StageData();
            stage.Setup(new StagePlayInfo { StageId = "Stage0001" });
            GameSystem.FindModule<SyncReportModule>().FinishStage(stage, true, false, 1f, 10, 10, 0, 0, Heart.CurrentState);
            stage.Cleanup();

            // blank speech bubble prefabs for the characters the town map builds, beside the game's Assets
            var assets = Application.dataPath;
            var dir = Directory.CreateTempSubdirectory("mt-town").FullName;
            var bubbles = new[] { "TownBubble", "CutsceneTalkBubble", "CutsceneThinkBubble", "CutsceneShoutBubble", "CutsceneWhisperBubble" };
            Directory.CreateDirectory(Path.Combine(dir, "Resources/Cutscene/TownCutscene"));
            foreach (var name in bubbles)
                File.WriteAllText(Path.Combine(dir, "Resources/Cutscene/TownCutscene", name + ".prefab"), "");
            Directory.CreateSymbolicLink(Path.Combine(dir, "Assets"), assets);
            Application.dataPath = dir;
            foreach (var name in bubbles)
                Resources.Load<GameObject>("Cutscene/TownCutscene/" + name).AddComponent<RectTransform>();
            // blank stand-ins for the scene's objects the town map loads into
            var scene = new[] { new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)), new GameObject("2DRoot"), CutsceneCanvas() };
            new GameObject("Camera", typeof(Camera)).transform.SetParent(scene[1].transform);
            var town = new Module[] { new TownModule(), new TownPopupSequenceModule(), new WorldMapModule(), new TownCutscene(), new StoryQuest(), new TownCameraController(), new TownTutorial() };
            foreach (var m in town)
                GameSystem.RegisterModule(m, ModulePriority.Default);
            try
            {
                var tutorial = GameSystem.FindModule<TownTutorial>();
                Assert.Equal(TownTutorial.Kind.SecondCutscene, tutorial.CurrentKind);
                // the quest update and the tutorial's steps are dispatched after delays in real time
                for (var end = DateTime.Now.AddSeconds(10); tutorial.CurrentKind != TownTutorial.Kind.FirstQuestStart && DateTime.Now < end; System.Threading.Thread.Sleep(10))
                    PlayerLoopStandIn.RunFrame();
                Assert.Contains("tc_st01e01s01", Model.StoryStorage.SeenCutscenes);
                Assert.Contains("Quest0101_1", GameSystem.FindModule<StoryQuest>().CurrentQuests.Keys);
                Assert.Equal(TownTutorial.Kind.FirstQuestStart, tutorial.CurrentKind);
            }
            finally
            {
                foreach (var m in town.Reverse())
                    GameSystem.UnregisterModule(m);
                foreach (var o in scene)
                    UnityEngine.Object.DestroyImmediate(o);
                Time.captureDeltaTime = 0;
                Application.dataPath = assets;
                Directory.Delete(dir, true);
            }
        }

        // UIRoot with the scene's cutscene canvas and its buttons, off as in the scene
        static GameObject CutsceneCanvas()
        {
            var root = new GameObject("UIRoot");
            var canvas = new GameObject("CutsceneCanvas", typeof(RectTransform), typeof(Canvas), typeof(UIEventPrefix));
            canvas.transform.SetParent(root.transform, false);
            new GameObject("AutoPlayToggle", typeof(RectTransform)).transform.SetParent(canvas.transform, false);
            var skip = new GameObject("SkipButton", typeof(RectTransform), typeof(Button), typeof(InputAssistant));
            skip.transform.SetParent(canvas.transform, false);
            skip.SetActive(false);
            canvas.SetActive(false);
            return root;
        }

        static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                PlayerLoopStandIn.RunFrame();
                GameSystem.Update();
                GameSystem.LastUpdate();
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
            }
        }

        // A player whose saved story progress names a day the quest database no longer has (a data update dropped it):
        // the town's StoryQuest registers and starts the story over instead of throwing on the missing day.
        [Fact]
        public void StoryQuestRegistersOverStoryProgressTheQuestDataNoLongerHas()
        {
            StartTests.BootWithoutCanvasModules();
            StorageModule.MakeDefault<Model.StoryStorage>();
            Model.StoryStorage.CurrentAreaNumber = 1;
            Model.StoryStorage.CurrentDayNumber = Model.StoryQuestDB.Data[0].Count + 1;
            var story = new StoryQuest();
            try
            {
                GameSystem.RegisterModule(story, ModulePriority.Default);
                Assert.Equal(1, story.CurrentChapterNumber);
                Assert.Equal(1, story.CurrentEpisodeNumber);
                Assert.Empty(story.CurrentQuests);
            }
            finally
            {
                GameSystem.UnregisterModule(story);
                StorageModule.MakeDefault<Model.StoryStorage>();
            }
        }

        // The photo studio (nonstop) event, opened as its dev command does: the phase reward is refused before the
        // phase's last level is cleared, given once when it is, and refused after (BasicStorage keeps the id).
        [Fact]
        public void NonstopEventPhaseRewardIsGivenOnceAfterThePhasesLastLevel()
        {
            StartTests.BootWithoutCanvasModules();
            var manager = GameSystem.FindModule<NonstopEventDataManager>();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(NonstopEventDataManager).GetMethod("Dev_StartNonstopEvent", flags).Invoke(manager, null);
            // the shipped game has no EventReward table; a blank reward for phase 1 of the event type
            Model.EventRewardDB.Items[NonstopEventDataManager.EVENT_TYPE] = new Dictionary<int, Model.EventRewardDB.Item>
            {
                [1] = new Model.EventRewardDB.Item { Id = "test", ServerItems = new List<Common.ServerItem>(), CostumeItems = new List<Common.CostumeItem>() }
            };
            try
            {
                Assert.True(manager.EventStatus);
                var progress = manager.CurrentProgress;
                progress.InitializePhase(0);
                progress.Level = 0;
                progress.IsStageCleared = true;
                Assert.False(manager.GainEventReward(0));

                progress.Level = NonstopEventDataManager.EVENT_PHASE_LEVEL_COUNT[0] - 1;
                Assert.True(manager.GainEventReward(0));
                Assert.False(manager.GainEventReward(0));
            }
            finally
            {
                Model.BasicStorage.NonstopEventProgress.Remove(manager.CurrentSeason);
                Model.BasicStorage.ReceivedNonstopEventRewards.Clear();
                typeof(NonstopEventDataManager).GetMethod("Dev_EndNonstopEvent", flags).Invoke(manager, null);
                Model.EventRewardDB.Items.Remove(NonstopEventDataManager.EVENT_TYPE);
            }
        }

        // A butterfly collecting event that ended with the player first of its ranking, closed by its dev command: the
        // reward FinishEvent reports (an EventRewardedReq, kept in SyncStorage until posted) names the event.
        [Fact]
        public void ButterflyEventRewardIsReportedWithTheEventsId()
        {
            StartTests.BootWithoutCanvasModules();
            // no UIRoot/DialogCanvas headless: without DialogModule the reward dialog is neither shown nor waited on
            GameSystem.UnregisterModule<DialogModule>();
            var butterfly = new ButterflyCollectingEventModule();
            GameSystem.RegisterModule(butterfly, ModulePriority.Default);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // the shipped game has no EventReward table; a blank reward for rank 1 of the event
            Model.EventRewardDB.Items["butterflyCollectingEvent"] = new Dictionary<int, Model.EventRewardDB.Item>
            {
                [1] = new Model.EventRewardDB.Item { Id = "test", ServerItems = new List<Common.ServerItem>(), CostumeItems = new List<Common.CostumeItem>() }
            };
            try
            {
                butterfly.EventId = "ButterflyCollectingEvent_Test";
                butterfly.EventBeginDateUtc = DateTime.UtcNow.AddDays(-3);
                butterfly.EventEndDateUtc = DateTime.UtcNow.AddHours(-1);
                butterfly.CollectedCount = butterfly.LastCheckedCount = 1000;
                // the ranking as the event's ranking dialog makes it: the competitors and the player, first
                typeof(ButterflyCollectingEventModule).GetMethod("UpdateRanking", flags).Invoke(butterfly, null);
                Assert.Equal(ButterflyCollectingEventModule.State.Reward, butterfly.GetEventState());

                Chore.Execute((System.Collections.IEnumerator)typeof(ButterflyCollectingEventModule).GetMethod("DevCommand_ClearEvent", flags).Invoke(butterfly, null));
                RunFrames(3);
                Assert.Equal(ButterflyCollectingEventModule.State.None, butterfly.GetEventState());
                var reward = Assert.Single(Model.SyncStorage.Requests.OfType<Protocol.EventRewardedReq>());
                Assert.Equal("ButterflyCollectingEvent_Test", reward.RewardId);
            }
            finally
            {
                Model.SyncStorage.Requests.RemoveAll(r => r is Protocol.EventRewardedReq);
                typeof(ButterflyCollectingEventModule).GetMethod("ClearEventData", flags).Invoke(butterfly, null);
                GameSystem.UnregisterModule(butterfly);
                GameSystem.RegisterModule(new DialogModule(), ModulePriority.Default);
                Model.EventRewardDB.Items.Remove("butterflyCollectingEvent");
            }
        }
    }
}
