/*
 * Plays a town cutscene loaded by id from GameDB. Play starts a Chore running PlayImpl. For the
 * first cutscene of a chain, PlayImpl shows the canvas, optionally hides the menu, announces the
 * start and switches the camera. It then runs the actions in groups from MakeActionGroups: actions
 * within a group run together, and the next group starts when all of them finish. Once skip is
 * requested, unfinished actions are canceled and every remaining action is applied instantly, one
 * at a time. Afterwards the characters involved return to idle and onPlayed runs. The last
 * cutscene calls EndCutscene to restore the camera, canvas and menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 마을 컷신(TownCutsceneData)을 재생합니다.
    /// 연출은 Timing에 따라 묶음으로 나뉘어 차례로 실행되며, 스킵하면 남은 연출은 결과만 바로 반영됩니다.
    /// </summary>
    public class TownCutscene : Module
    {
        #region Messages
        public class CutsceneStarted : MessageBase
        {
        }

        public class CutsceneEnded : MessageBase
        {
        }

        /// <summary>
        /// 컷신 중 화면을 눌렀음 (말풍선, 애니메이션, 사운드 넘기기)
        /// </summary>
        public class ForegroundClicked : MessageBase
        {
        }

        /// <summary>
        /// 스킵으로 진행 중이던 캐릭터 연출이 취소되었음
        /// </summary>
        public class CharacterActionCanceled : MessageBase
        {
            public string CharacterId;
            public TownCutsceneAction.ActionType ActionType;
        }

        public class SetButtonStatusCall : MessageBase
        {
            public bool SkipButtonStatus;
            public bool AutoPlayToggleStatus;
        }
        #endregion

        private const string CANVAS_PATH = "UIRoot/CutsceneCanvas";

        [SceneObject(CANVAS_PATH)]
        private Canvas canvas;
        [SceneObject(CANVAS_PATH + "/SkipButton")]
        private RectTransform skipButtonTr;
        [SceneObject(CANVAS_PATH + "/AutoPlayToggle")]
        private RectTransform autoPlayToggleTr;

        [Injection]
        private CharacterViewModule characterViewModule;

        [Managed]
        private Chore playChore;

        /// <summary>
        /// Stays true across chained cutscenes until EndCutscene, or until the module is
        /// unregistered.
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Remembered from the first cutscene of a chain, so EndCutscene shows the menu again only
        /// if it was hidden.
        /// </summary>
        private bool hidesMenu;
        private bool isAutoPlay;
        private bool isSkippable;
        private bool isSkipButtonEnabled = true;
        private bool isAutoPlayToggleEnabled = true;
        /// <summary>
        /// Set by Skip and polled by PlayImpl between groups and on every update while a group
        /// runs. It is cleared when each cutscene starts.
        /// </summary>
        private bool skipRequested;
        /// <summary>
        /// The current group's actions paired with their Chores, kept so a skip or unregistration
        /// can cancel the ones still running.
        /// </summary>
        private readonly List<KeyValuePair<TownCutsceneAction, Chore>> runningActions = new List<KeyValuePair<TownCutsceneAction, Chore>>();

        public override void OnUnregistering()
        {
            // Cancels without dispatching CharacterActionCanceled, and clears isPlaying without
            // calling EndCutscene.
            CancelRunningActions(false);
            isPlaying = false;
        }

        #region Public Methods
        /// <summary>
        /// 컷신을 재생합니다. 컷신을 찾을 수 없으면 null을 반환합니다.
        /// 여러 컷신을 이어서 재생할 때는 첫 컷신에 isFirst, 마지막 컷신에 isLast를 지정합니다.
        /// </summary>
        public Chore Play(string cutsceneId, bool isFirst, bool isLast, bool skippable, bool hideMenu, Action onPlayed = null)
        {
            // An empty or unknown id returns null without changing any playback state.
            if (cutsceneId.IsNullOrEmpty() || !GameDB.TownCutsceneTable.IdMap.ContainsKey(cutsceneId))
            {
                Debug.LogWarning("존재하지 않는 컷신입니다. cutsceneId = " + cutsceneId);
                return null;
            }

            var data = new TownCutsceneData();
            if (!data.LoadFromName(GameDB.TownCutsceneTable.IdMap[cutsceneId].File))
            {
                Debug.LogWarning("컷신 파일을 읽을 수 없습니다. cutsceneId = " + cutsceneId);
                // 이어지는 컷신의 마지막이 빠지면 여기서 컷신을 마칩니다.
                if (isLast && isPlaying && (playChore == null || !playChore.IsExecuting))
                    EndCutscene();
                return null;
            }

            // The previous playChore is passed to Smart.Cleanup before it is replaced by the new
            // one.
            Smart.Cleanup(ref playChore);
            isPlaying = true;
            playChore = Chore.Execute(PlayImpl(data, isFirst, isLast, skippable, hideMenu, onPlayed));
            return playChore;
        }

        public bool IsOnPlaying()
        {
            return isPlaying;
        }

        public bool IsOnAutoPlay()
        {
            // Reported only while playing. isAutoPlay itself is reset in EndCutscene.
            return isPlaying && isAutoPlay;
        }

        /// <summary>
        /// 진행 중인 연출을 멈추고 남은 연출의 결과만 바로 반영합니다.
        /// </summary>
        public void Skip()
        {
            // Only sets the flag, and only if all three conditions hold. PlayImpl reacts to it at
            // its next check.
            if (isPlaying && isSkippable && isSkipButtonEnabled)
                skipRequested = true;
        }

        public void SetAutoPlay(bool autoPlay)
        {
            // While the toggle is disabled, requests to change auto play are ignored.
            if (isAutoPlayToggleEnabled)
                isAutoPlay = autoPlay;
        }
        #endregion

        #region Handlers
        [Handler("CutsceneCanvas/Foreground")]
        private void Handler_Foreground(InputAssistant.Clicked msg)
        {
            // Clicks outside playback are not forwarded.
            if (isPlaying)
                new ForegroundClicked().Dispatch();
        }

        [Handler("CutsceneCanvas/SkipButton")]
        private void Handler_Skip(InputAssistant.Clicked msg)
        {
            Skip();
        }

        [Handler("CutsceneCanvas/AutoPlayToggle")]
        private void Handler_AutoPlay(InputAssistant.Clicked msg)
        {
            SetAutoPlay(!isAutoPlay);
        }

        [Handler]
        private void Handler(SetButtonStatusCall call)
        {
            // These flags last only until the next PlayImpl starts, because it enables both
            // buttons again.
            isSkipButtonEnabled = call.SkipButtonStatus;
            isAutoPlayToggleEnabled = call.AutoPlayToggleStatus;
            UpdateButtons();
        }
        #endregion

        #region Internal Methods
        private IEnumerator PlayImpl(TownCutsceneData data, bool isFirst, bool isLast, bool skippable, bool hideMenu, Action onPlayed)
        {
            isSkippable = skippable;
            skipRequested = false;
            // Every cutscene in a chain resets the skip request and button state, so a skip in one
            // cutscene does not carry into the next.
            isSkipButtonEnabled = true;
            isAutoPlayToggleEnabled = true;
            UpdateButtons();

            if (isFirst)
            {
                // This runs only when isFirst is set. A chain whose first call lacks isFirst never
                // shows the canvas or hides the menu.
                canvas.SetActive(true);
                hidesMenu = hideMenu;
                if (hidesMenu)
                    new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None }.Dispatch();
                new CutsceneStarted().Dispatch();
                SetCameraMode(TownCameraController.State.Cutscene);
            }

            var actions = data.GetActionList();
            foreach (var group in MakeActionGroups(actions))
            {
                // Once skipping, each action of the remaining groups runs with instantApply,
                // awaited one after another.
                if (skipRequested)
                {
                    foreach (var action in group)
                        yield return Chore.Create(action.DoAction(true));
                    continue;
                }

                runningActions.Clear();
                foreach (var action in group)
                    runningActions.Add(new KeyValuePair<TownCutsceneAction, Chore>(action, Chore.Execute(action.DoAction(false))));

                // Checked once per update until every Chore has finished or a skip is requested.
                while (!skipRequested && runningActions.Exists(x => x.Value.IsExecuting))
                    yield return WaitFor.Update();

                if (skipRequested)
                {
                    // 진행 중이던 연출을 멈추고 결과만 반영
                    foreach (var action in CancelRunningActions(true))
                        yield return Chore.Create(action.DoAction(true));
                }
                runningActions.Clear();
            }

            // After all groups, every action's inner chores are cancelled and cleared, including
            // those of actions that finished normally.
            foreach (var action in actions)
                action.ClearInnerActions();

            foreach (var characterId in GetCharacterIds(actions))
            {
                var character = characterViewModule != null ? characterViewModule.FindCharacter(characterId) : null;
                if (character != null)
                    character.ChangeState(Character.State.Idle, false);
            }

            if (onPlayed != null)
                onPlayed();

            // Between chained cutscenes the canvas, camera mode and hidden menu stay as they are.
            if (isLast)
                EndCutscene();
        }

        private void EndCutscene()
        {
            SetCameraMode(TownCameraController.State.Idle);
            canvas.SetActive(false);
            if (hidesMenu)
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All }.Dispatch();
            isPlaying = false;
            isAutoPlay = false;
            hidesMenu = false;
            new CutsceneEnded().Dispatch();
        }

        private void UpdateButtons()
        {
            // The skip button needs both the cutscene's skippable setting and the enabled flag.
            // The auto-play toggle depends only on its own flag.
            skipButtonTr.SetActive(isSkippable && isSkipButtonEnabled);
            autoPlayToggleTr.SetActive(isAutoPlayToggleEnabled);
        }

        private static void SetCameraMode(TownCameraController.State state)
        {
            // The camera mode changes only when a TownCameraController module is registered.
            if (GameSystem.FindModule<TownCameraController>() != null)
                TownCameraController.SetCameraMode(state);
        }

        /// <summary>
        /// 진행 중인 연출을 취소하고, 끝나지 않았던 연출 목록을 반환합니다.
        /// </summary>
        private List<TownCutsceneAction> CancelRunningActions(bool notify)
        {
            var canceled = new List<TownCutsceneAction>();
            foreach (var pair in runningActions)
            {
                // Null or already finished Chores are left out of the returned list.
                if (pair.Value == null || !pair.Value.IsExecuting)
                    continue;

                pair.Value.Cancel();
                pair.Key.ClearInnerActions();
                canceled.Add(pair.Key);

                var characterId = pair.Key.GetCharacterIdOrEmpty();
                // Notification is off when called from OnUnregistering.
                if (notify && !characterId.IsNullOrEmpty())
                    new CharacterActionCanceled { CharacterId = characterId, ActionType = pair.Key.Type }.Dispatch();
            }
            runningActions.Clear();
            return canceled;
        }

        /// <summary>
        /// Sequential은 새 묶음을 시작하고, Immediate는 앞 묶음에 함께 실행되며, Exclusive는 홀로 한 묶음이 됩니다.
        /// </summary>
        private static List<List<TownCutsceneAction>> MakeActionGroups(List<TownCutsceneAction> actions)
        {
            var groups = new List<List<TownCutsceneAction>>();
            // Starting with closed = true makes the first action always open a group. For example,
            // timings Sequential, Immediate, Exclusive, Immediate, Sequential give the groups [S,
            // I], [E], [I], [S]: an Immediate action after an Exclusive one starts its own group.
            bool closed = true;
            foreach (var action in actions)
            {
                if (closed || action.Timing != TownCutsceneAction.ActionTiming.Immediate)
                    groups.Add(new List<TownCutsceneAction>());
                groups[groups.Count - 1].Add(action);
                closed = action.Timing == TownCutsceneAction.ActionTiming.Exclusive;
            }
            return groups;
        }

        private static List<string> GetCharacterIds(List<TownCutsceneAction> actions)
        {
            // Ids are kept in order of first appearance, without duplicates, and empty ids are
            // skipped.
            var ids = new List<string>();
            foreach (var action in actions)
            {
                var characterId = action.GetCharacterIdOrEmpty();
                if (!characterId.IsNullOrEmpty() && !ids.Contains(characterId))
                    ids.Add(characterId);
            }
            return ids;
        }
        #endregion
    }
}
