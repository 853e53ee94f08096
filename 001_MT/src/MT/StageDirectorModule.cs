/*
 * Runs a stage's presentation and scene flow as a module: it owns the enter, play and finish
 * direct objects, ticking them and the player status each frame. Messages drive most of the work.
 * Action count changes toggle input and the adviser. Voice requests are turned into sound names
 * and played under mute rules. A flow control request at the NextScene step scrolls the camera
 * through every scene whose objectives are done. The first turn start reports booster use to the
 * sync module once per registration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    public class StageDirectorModule : Module
    {
        /// <summary>
        /// Carries no data; only its type matters to handlers.
        /// </summary>
        public class StageEntered : MessageBase
        {

        }

        /// <summary>
        /// Dispatched at the end of NextSceneChore, and awaited by the flow control handler before
        /// it checks objectives again.
        /// </summary>
        public class SceneIndexChanged : MessageBase
        {
            public int SceneIndex;
        }

        public class PlayVoiceCall : MessageBase
        {
            public string VoiceName;
            /// <summary>
            /// Game seconds to wait before the previous voice is stopped and this one starts.
            /// </summary>
            public float Delay = 0.0f;
            /// <summary>
            /// Plays the voice even when VoiceMute is set, though still not while Scouter is
            /// active.
            /// </summary>
            public bool Force = false;
            /// <summary>
            /// A stoppable voice is skipped while muteTimer is running, and is remembered so the
            /// next voice can stop it.
            /// </summary>
            public bool Stoppable = false;
            /// <summary>
            /// When non-zero, restarts muteTimer with this many seconds so later stoppable voices
            /// stay silent until it runs out.
            /// </summary>
            public float MuteStoppable = 0f;
        }

        public class NextSceneCall : MessageBase
        {
        }

        private const string VOICE_TEMPLATE = "Vox_{0}_{1}";

        public int SceneIndex { get; set; } = 0;

        public bool VoiceMute { get; set; } = false;

        public bool IsChangingScene { get; set; } = false;
        public bool IsBoostersConsumed { get; private set; }

        [Injection] private SyncReportModule syncModule = null;
        [Injection] private Stage stage = null;
        [Injection] private Grid grid = null;
        [Injection] private StageData stageData = null;
        [Injection] private Adviser adviser = null;
        [Injection] private TurnCounter turnCounter = null;
        [Injection] private StageCameraController cameraController = null;

        private UICharacterEffect uiCharacterEffect = new UICharacterEffect();
        private PlayerStatus playerStatus = new PlayerStatus();

        private StageEnterDirect stageEnterDirect = new StageEnterDirect();
        private StagePlayDirect stagePlayDirect = new StagePlayDirect();
        private StageFinishDirect stageFinishDirect = new StageFinishDirect();

        /// <summary>
        /// Resets scene index and mute for a fresh stage. It registers PlayerStatus as its own
        /// module and sets up the three directs. Then it hides every status element instantly.
        /// </summary>
        public override void OnRegistered()
        {
            SceneIndex = 0;
            VoiceMute = false;

            uiCharacterEffect.Setup();
            GameSystem.RegisterModule(playerStatus, ModulePriority.Default);

            stageEnterDirect.Setup();
            stagePlayDirect.Setup();
            stageFinishDirect.Setup();

            new PlayerStatus.SetVisibleCall()
            {
                VisibleStatus = StatusType.None,
                IsInstant = true,
                FixCoinToRightPosition = true,
            }.Dispatch();
        }

        /// <summary>
        /// Undoes OnRegistered in the same order and clears IsChangingScene, since an interrupted
        /// NextSceneChore would leave it set.
        /// </summary>
        public override void OnUnregistering()
        {
            uiCharacterEffect.Cleanup();
            GameSystem.UnregisterModule<PlayerStatus>();
            stageEnterDirect.Cleanup();
            stagePlayDirect.Cleanup();
            stageFinishDirect.Cleanup();
            IsChangingScene = false;
        }

        public override void Update()
        {
            stageEnterDirect.Update();
            stagePlayDirect.Update();
            stageFinishDirect.Update();
            playerStatus.Update();
        }

        /// <summary>
        /// Only real count changes act here; display-only updates are ignored. Input and the
        /// adviser are on while actions remain, for example 3 of 5 used, and off once the count
        /// reaches the maximum. The stage is unpaused either way.
        /// </summary>
        [Handler]
        private void Handler(Stage.ActionCountChanged msg)
        {
            if (msg.UpdateDisplayOnly == false)
            {
                bool value = msg.ActionCount < msg.MaxActionCount;
                StageInputModule.IsEnabled = value;
                stage.IsPaused = false;
                adviser.SetActive(value);
            }
        }

        [Handler]
        private void Handler(TurnCounter.TurnStart msg)
        {
            CheckBoosterComsumed();
        }

        /// <summary>
        /// Builds the sound name from the partner and the voice name, for example partner A and
        /// voice Win give Vox_A_Win. It then applies the mute and stoppable rules before playing.
        /// </summary>
        [Handler]
        private IEnumerator Handler(PlayVoiceCall msg)
        {
            if (Scouter.IsActive())
                yield break;

            string voice = string.Format(VOICE_TEMPLATE, stageData.PlayInfo.Partner, msg.VoiceName);
            if (VoiceMute == false || msg.Force)
            {
                // The check runs before the delay, so the timer state at request time decides
                // whether a stoppable voice is dropped.
                if (msg.Stoppable && muteTimer.IsIntervalOver == false)
                {
                    yield break;
                }
                if (msg.Delay > 0.0f)
                {
                    yield return WaitFor.GameSeconds(msg.Delay);
                }

                // Any remembered stoppable voice is cut off by the next voice that plays,
                // stoppable or not; a non-stoppable voice then leaves lastVoice null.
                if (lastVoice.IsNullOrEmpty() == false)
                {
                    SoundModule.StopSound(lastVoice);
                    lastVoice = null;
                }
                if (msg.Stoppable)
                {
                    lastVoice = voice;
                }
                if(msg.MuteStoppable != 0f)
                {
                    muteTimer.Reset(msg.MuteStoppable);
                }
                SoundModule.PlaySound(voice, 1.0f, 0.0f);
            }
            else
            {
                Debug.Log($"Skip {voice}");
            }
        }

        /// <summary>
        /// One shared message instance; each PlayVoice call overwrites all five fields before
        /// dispatching it.
        /// </summary>
        private static PlayVoiceCall playVoiceCall = new PlayVoiceCall();

        private static string lastVoice = string.Empty;

        /// <summary>
        /// Starts with a 1 second interval on Unity frame time; MuteStoppable values replace that
        /// interval on reset.
        /// </summary>
        private static TimeTracker muteTimer = TimeTracker.Create(1f, ClockType.UnityFrameTime);

        public static void PlayVoice(string voiceName, float delay = 0.0f, bool force = false, bool stoppable = false, float muteStoppable = 0f)
        {
            playVoiceCall.VoiceName = voiceName;
            playVoiceCall.Delay = delay;
            playVoiceCall.Force = force;
            playVoiceCall.Stoppable = stoppable;
            playVoiceCall.MuteStoppable = muteStoppable;
            playVoiceCall.Dispatch();
        }

        /// <summary>
        /// Returns true when every objective is done for the current scene. When an ice cream
        /// objective exists, bomb and color objectives are not required. An out-of-range SceneIndex
        /// logs an error and returns false, so no scroll happens.
        /// </summary>
        private bool CheckObjectiveOnScene()
        {
            if (SceneIndex < stageData.Scenes.Count)
            {
                IcecreamObjective icecream = null;
                // Only the first ice cream objective found is needed; its presence is all the
                // second loop checks.
                foreach (Objective objective in EntitySystem.Enumerable<Objective>())
                {
                    if (objective is IcecreamObjective)
                    {
                        icecream = objective as IcecreamObjective;
                        break;
                    }
                }

                foreach (Objective objective in EntitySystem.Enumerable<Objective>())
                {
                    if (objective.IsCompletedOnScene)
                        continue;

                    // 폭탄이나 색칠이 다음 씬으로 넘어가도록
                    if (icecream != null && (objective is BombObjective || objective is ColorObjective))
                        continue;

                    return false;
                }
                return true;
            }
            else
            {
                Debug.LogError("SceneIndex가 범위를 벗어남");
                return false;
            }
        }

        /// <summary>
        /// Moves on only when a later scene exists; on the last scene it just logs a warning.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(NextSceneCall msg)
        {
            if (SceneIndex < stageData.Scenes.Count - 1)
            {
                yield return NextSceneChore();
            }
            else
            {
                Debug.LogWarning($"다음 씬 없음 Current sceneIndex = {SceneIndex}");
            }
        }

        /// <summary>
        /// Handles the NextScene flow step. While the current scene's objectives are all complete,
        /// it asks for the next scene and waits for the scroll to finish. The loop can pass through
        /// several cleared scenes in a row.
        /// </summary>
        [RequestHandler(FlowControl.Step.NextScene)]
        private IEnumerator Handler(FlowControl.FlowControlRequest req)
        {
            bool hasNextScene = SceneIndex < stageData.Scenes.Count - 1;
            if (hasNextScene == false)
            {
                yield return Exit.Reply(req);
            }

            bool isSceneScrolled = false;
            while (CheckObjectiveOnScene())
            {
                StageInputModule.IsEnabled = false;
                new NextSceneCall().Dispatch();
                // Waits for NextSceneChore to finish and then one more update, so objective states
                // reflect the new scene before the loop checks again.
                yield return WaitFor.Message<SceneIndexChanged>();
                yield return WaitFor.Update();
                isSceneScrolled = true;
            }

            // After any scroll, input is restored. If the new board already holds a match, the
            // control is set to Reset so the flow runs again for it.
            if(isSceneScrolled)
            {
                StageInputModule.IsEnabled = true;

                Judge.MatchTestAllQuery query = new Judge.MatchTestAllQuery();
                if (query.Query() && query.Matched)
                {
                    req.Control = FlowControl.Control.Reset;
                }
            }

            yield return Exit.Reply(req);
        }

        /// <summary>
        /// Disables the adviser and waits until the board is stable. It pauses the stage, advances
        /// SceneIndex and scrolls the camera to the new scene. The new area is activated and play
        /// resumes only after the camera reports it is done.
        /// </summary>
        private IEnumerator NextSceneChore()
        {
            IsChangingScene = true;
            adviser.SetActive(false);

            if (stage.IsStable == false)
            {
                yield return WaitFor.Message<Stage.Stabled>();
            }
            stage.IsPaused = true;

            ++SceneIndex;
            // Offset from a scene's origin to its center cell: ((11, 9) - (1, 1)) / 2 = (5, 4).
            Vector2 centerOffset = (new Vector2(11f, 9f) - Vector2.one) / 2f;
            SceneInfo scene = stageData.Scenes[SceneIndex];
            Vector2 nextCell = scene.Origin.ToVector2() + centerOffset;
            // Scroll duration grows with distance; for example 10 cells at a ScrollSpeed of 5
            // gives an interval of 2.
            float interval = Vector2.Distance(cameraController.CellPos, nextCell) / StageOptions.ScrollSpeed;

            SoundModule.PlaySound("ScreenShiftWind");
            cameraController.Move(stageData.Scenes[SceneIndex].Origin, centerOffset, interval);
            yield return WaitFor.Message<StageCameraController.MoveCompleted>();

            HapticModule.TriggerHaptic(HapticType.UI);
            grid.SetActiveArea(SceneIndex);
            stage.IsPaused = false;

            adviser.SetActive(true);
            new SceneIndexChanged { SceneIndex = SceneIndex }.Dispatch();
        }

        /// <summary>
        /// Restarts the stage from a new play info that copies only the stage file name from the
        /// current one.
        /// </summary>
        [DevCommand("MT STAGE", "스테이지 리로드")]
        private void ReloadStage()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();
            StagePlayInfo playInfo = new StagePlayInfo();
            playInfo.StageFileName = stageData.PlayInfo.StageFileName;
            new AppStateModule.StartStageCall()
            {
                PlayInfo = playInfo,
            }.Dispatch();
        }

        [DevCommand("MT STAGE", "스테이지 클리어")]
        private void ClearStage()
        {
            new Stage.DevForceFinish()
            {
                Success = true,
            }.Dispatch();
            new DebugMenuCanvasController.CloseCall().Dispatch();
        }

        [DevCommand("MT STAGE", "스테이지 실패")]
        private void StageFailed()
        {
            new Stage.DevForceFinish()
            {
                Success = false,
            }.Dispatch();
            new DebugMenuCanvasController.CloseCall().Dispatch();
        }

        [DevCommand("MT STAGE", "다음 씬으로")]
        private void TestNextScene()
        {
            new NextSceneCall().Dispatch();
        }

        [DevCommand("MT STAGE", "스테이지 나가기")]
        private void ExitStage()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();
            // false and true select stage exit versus going to the title in CallExit.
            stageFinishDirect.CallExit(false);
        }

        [DevCommand("MT STAGE", "타이틀로 나가기")]
        private void GoToTitle()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();
            stageFinishDirect.CallExit(true);
        }

        /// <summary>
        /// Runs on every turn start but acts once per registration, from turn 1 on, after boosters
        /// are deployed or there are none. Each applied booster adds one item to prepare, and each
        /// applied and used booster adds one item to consume. The flag is set even when Scouter is
        /// active and the sync call is skipped.
        /// </summary>
        private void CheckBoosterComsumed()
        {
            if (IsBoostersConsumed)
                return;

            if (turnCounter.CurrentTurn < 1)
                return;

            if (stageEnterDirect.IsBoosterDeployed == false && stageEnterDirect.IsNoBooster == false)
                return;

            IsBoostersConsumed = true;

            List<ServerItem> consume = new List<ServerItem>();
            List<ServerItem> prepare = new List<ServerItem>();
            for (int i = 0; i < stageEnterDirect.BoosterApplied.Length; ++i)
            {
                if (stageEnterDirect.BoosterApplied[i])
                {
                    // The booster's array index is mapped to its server item type.
                    ServerItemType type = SyncResources.BoosterIndexToType(i);
                    prepare.Add(ServerItem.NewStackable(type, 1));

                    if (stageEnterDirect.BoosterUsed[i])
                        consume.Add(ServerItem.NewStackable(type, 1));
                }
            }
            if (Scouter.IsActive() == false)
            {
                syncModule.StartStage(stageData, consume, prepare, Heart.CurrentState);
            }
        }
    }
}
