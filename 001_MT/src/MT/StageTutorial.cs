/*
 * Runs a scripted, step-by-step tutorial inside a stage. On setup it decides whether the stage's
 * tutorial applies, loads the action presets and merges them into a working copy of the stage's
 * actions, then starts TimerChore, which starts each action in turn. BeginTutorial dispatches
 * begin messages for focus, recommend arrows, control restriction, aim targets and item tutorials,
 * and spawns arrows, hands, text boxes and images placed by mapping grid cells into UI space.
 * Event handlers watch for the current action's clear condition and call EndTutorial, which
 * dispatches the end messages, despawns the prefabs and advances currentIndex. The flags
 * isPlaying, isWaitForStable, isTutorialDelay and isStageFinished gate both the timer loop and the
 * replies to the item usable and cancelable queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using Dest.Math;
using MT.Model;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class StageTutorial : ResettableEntity
    {
        /// <summary>
        /// Shared base for the tutorial messages; Dispatch takes no argument and passes null to the
        /// base Dispatch.
        /// </summary>
        public class TutorialMessageBase : MessageBase
        {
            public void Dispatch() => base.Dispatch(null);
        }

        // 블록에 포커스 추가
        public class FocusingBegin : TutorialMessageBase
        {
            /// <summary>
            /// These flags are copied from the current action's Highlight settings in Focusing
            /// before each dispatch.
            /// </summary>
            public bool HighlightActionCount;
            public bool HighlightObjectiveGroup;
            public bool HighlightEraserButton;
            public bool HighlightScissorsButton;
            public bool HighlightHammerButton;
            /// <summary>
            /// This single message instance is reused, so Focusing clears and refills Cells for
            /// every action.
            /// </summary>
            public List<PointI> Cells = new List<PointI>();
        }

        // 블록에 포커스 제거
        public class FocusingEnd : TutorialMessageBase
        {
        }

        // 블록에 화살표 추가
        public class RecommendBegin : TutorialMessageBase
        {
            /// <summary>
            /// The key is the recommended cell and the value is a direction offset from
            /// DIRECTIONS_WITH_CENTER. Dictionary.Add throws if two recommends share the same
            /// position.
            /// </summary>
            public Dictionary<PointI, PointI> Cells = new Dictionary<PointI, PointI>();
        }

        // 블록에 화살표 제거
        public class RecommendEnd : TutorialMessageBase
        {
            /// <summary>
            /// EndTutorial sets this to true only when the last action ended with no DelayAfter and
            /// a condition other than Match or one of the Use conditions.
            /// </summary>
            public bool StartAdvise;
        }

        // 블록 조작 제한
        public class RestrictControlBegin : TutorialMessageBase
        {
            /// <summary>
            /// Both flags and ControlCells are copied from the current action in Control.
            /// </summary>
            public bool ProhibitSwap;
            public bool ProhibitBurst;
            public List<PointI> ControlCells = new List<PointI>();
        }

        // 블록 조작 제한 해제
        public class RestrictControlEnd : TutorialMessageBase
        {
        }

        // 튜토리얼 화살표 그리기
        public class DrawArrowBegin : TutorialMessageBase
        {
            /// <summary>
            /// Each flag is copied from the matching Arrow field of the current action in
            /// DrawArrows.
            /// </summary>
            public bool ActionCount;
            public bool EraserButton;
            public bool ScissorsButton;
            public bool HammerButton;
        }

        // 튜토리얼 화살표 제거
        public class DrawArrowEnd : TutorialMessageBase
        {
        }

        // 아이템 튜토리얼 시작
        public class ItemTutorialBegin : TutorialMessageBase
        {
            /// <summary>
            /// Holds one of the six SelectEraser/Scissors/Hammer or UseEraser/Scissors/Hammer
            /// conditions, set by DispatchItemTutorialMsg.
            /// </summary>
            public TutorialClearCondition Condition;
        }

        // 아이템 튜토리얼 끝
        public class ItemTutorialEnd : TutorialMessageBase
        {
        }

        // 지정된 타겟만 게임에 출력
        public class FixAimTargetUpdated : TutorialMessageBase
        {
            /// <summary>
            /// Filled from the current action's AimTargetCells in FixAimTarget.
            /// </summary>
            public List<PointI> Cells = new List<PointI>();
        }

        // 지연 튜토리얼 시작
        public class TutorialDelayBegin : TutorialMessageBase
        {
        }

        // 지연 튜토리얼 끝
        public class TutorialDelayEnd : TutorialMessageBase
        {
            /// <summary>
            /// TimerChore sets this after a DelayAfter wait: it is true when no action is left to
            /// run.
            /// </summary>
            public bool StartAdvise;
        }

        // 튜토리얼 대기 상태 시작
        public class TutorialWaitForStableBegin : TutorialMessageBase
        {
        }

        // 튜토리얼 대기 상태 끝
        public class TutorialWaitForStableEnd : TutorialMessageBase
        {
        }

        /// <summary>
        /// The reply is false during a delay or a stable wait. While controls are restricted, it is
        /// true only if the current action is SelectEraser.
        /// </summary>
        public class EraserUsableQuery : QueryBase
        {
            [QueryReply]
            public bool IsUsable;
        }

        /// <summary>
        /// Follows the same rule as the eraser query, with SelectScissors as the only condition
        /// allowed while controls are restricted.
        /// </summary>
        public class ScissorsUsableQuery : QueryBase
        {
            [QueryReply]
            public bool IsUsable;
        }

        /// <summary>
        /// Follows the same rule as the eraser query, with SelectHammer as the only condition
        /// allowed while controls are restricted.
        /// </summary>
        public class HammerUsableQuery : QueryBase
        {
            [QueryReply]
            public bool IsUsable;
        }

        /// <summary>
        /// The reply is false only while the current action's condition is UseEraser, so the item
        /// cannot be backed out of mid-step.
        /// </summary>
        public class EraserCancelableQuery : QueryBase
        {
            [RequestReply]
            public bool IsCancelable;
        }

        /// <summary>
        /// The reply is false only while the current action's condition is UseScissors.
        /// </summary>
        public class ScissorsCancelableQuery : QueryBase
        {
            [RequestReply]
            public bool IsCancelable;
        }

        /// <summary>
        /// The reply is false only while the current action's condition is UseHammer.
        /// </summary>
        public class HammerCancelableQuery : QueryBase
        {
            [RequestReply]
            public bool IsCancelable;
        }


        /// <summary>
        /// Paired with the stage camera in CellToUI and UIToCell, using viewport coordinates as the
        /// common space between the two cameras.
        /// </summary>
        [SceneObject("UIRoot/Camera")]
        Camera uiCamera = null;

        /// <summary>
        /// Activated only when the tutorial is enabled. Its sortingOrder is also given to FX
        /// renderers and to the text box character so they draw in the tutorial layer.
        /// </summary>
        [SceneObject("UIRoot/StageTutorialCanvas")]
        Canvas canvas = null;

        [Injection]
        private StageData stageData = null;

        [Injection]
        private Adviser adviser = null;

        [Injection]
        private Grid grid = null;

        [Injection]
        private StageCameraController stageCameraController = null;

        /// <summary>
        /// This is true while an action is showing, while the code waits for the board to
        /// stabilize, or during a DelayBefore or DelayAfter wait.
        /// </summary>
        public bool IsTutorialRunning => isPlaying || isWaitForStable || isTutorialDelay;

        /// <summary>
        /// Order matters here. LoadTemplates must run before LoadTutorial, which applies templates
        /// while cloning. IsTutorialEnable reads tutorialInfo, so it must run after LoadTutorial.
        /// TimerChore starts only when the tutorial is enabled, and every handler returns early
        /// when isTutorialEnable is false. The method returns true on every path.
        /// </summary>
        protected override bool OnSetup()
        {
            currentIndex = 0;
            isPlaying = false;
            isTutorialDelay = false;
            isWaitForStable = false;
            isBoosterDeployed = false;
            isStageFinished = false;

            if (IsTutorialExist())
            {
                LoadTemplates();
                LoadTutorial(stageData.StageTutorialInfo);
                isTutorialEnable = IsTutorialEnable();

                if (isTutorialEnable)
                {
                    // Forces InitCoordinateInfo to measure again on the first BeginTutorial of
                    // this setup.
                    isCoodinatesInitialized = false;

                    canvas.SetActive(true);
                    // The first action cannot start until a Stage.Stabled message clears this
                    // flag.
                    isWaitForStable = true;
                    timerChore = Chore.Execute(TimerChore);
                }
                else
                    canvas.SetActive(false);
            }
            else
                canvas.SetActive(false);

            return true;
        }

        /// <summary>
        /// Releases the working tutorial copy and the loaded templates, then despawns any prefabs,
        /// hand chores and effects still alive.
        /// </summary>
        protected override void OnCleanup()
        {
            if (tutorialInfo != null)
            {
                tutorialInfo.Clear();
                tutorialInfo = null;
            }

            foreach (var template in templates)
                template.Clear();
            templates.Clear();

            CleanUpPrefabs();
        }

        /// <summary>
        /// Clears the stable wait set in OnSetup or BeginTutorial, which lets TimerChore start the
        /// next action. The end message goes out once for each wait.
        /// </summary>
        [Handler]
        private void Handler(Stage.Stabled msg)
        {
            if (isTutorialEnable == false)
                return;

            if (isWaitForStable)
            {
                isWaitForStable = false;

                tutorialWaitForStableEnd.Dispatch();
            }
        }

        /// <summary>
        /// Ends the current action when its clear condition is Match.
        /// </summary>
        [Handler]
        private void Handler(Match.Complete msg)
        {
            if (isTutorialEnable == false)
                return;

            if (isPlaying)
            {
                var action = tutorialInfo.Actions[currentIndex];
                if (action.Condition == TutorialClearCondition.Match)
                    EndTutorial();
            }
        }

        /// <summary>
        /// A bomb spawning also satisfies a Match condition.
        /// </summary>
        [Handler]
        private void Handler(Bomb.Spawned msg)
        {
            if (isTutorialEnable == false)
                return;

            if (isPlaying)
            {
                var action = tutorialInfo.Actions[currentIndex];
                if (action.Condition == TutorialClearCondition.Match)
                    EndTutorial();
            }
        }

        /// <summary>
        /// float.MinValue means no press has been recorded. ResetPointer restores that value when
        /// an action starts or ends and on every pointer up.
        /// </summary>
        private float pointerDownTime;

        [Handler("ScreenCanvas/ScreenPanel")]
        private void Handler_ScreenPanel(InputAssistant.PointerDown msg)
        {
            if (isTutorialEnable == false)
                return;

            if (isPlaying)
            {
                // Only the first press of a gesture is recorded; later PointerDowns leave the
                // stored time alone.
                if (pointerDownTime == float.MinValue)
                    pointerDownTime = timer;
            }
        }

        /// <summary>
        /// Touches count only after TouchTutorialWaitSeconds have passed since BeginTutorial reset
        /// the timer. For example, with a wait of 1s, a release at timer 0.5 is ignored.
        /// </summary>
        [Handler("ScreenCanvas/ScreenPanel")]
        private void Handler_ScreenPanel(InputAssistant.PointerUp msg)
        {
            if (isTutorialEnable == false)
                return;

            ResetPointer();

            if (isPlaying == false)
                return;

            if (isPlaying && Model.TutorialOptions.TouchTutorialWaitSeconds < timer)
            {
                var action = tutorialInfo.Actions[currentIndex];
                if (action.Condition == TutorialClearCondition.Touch)
                    EndTutorial();
                else
                {
                    // For an action that is not cleared by a touch, a late touch still removes its
                    // text boxes and images. Arrows, hands and restrictions stay in place.
                    Smart.Cleanup(ref textBoxes);
                    Smart.Cleanup(ref images);
                }
            }
        }

        /// <summary>
        /// Pressing an item button ends the action only if the button's type matches the Select
        /// condition of the current action.
        /// </summary>
        [Handler]
        private void Handler(ItemButton.Activated msg)
        {
            if (isTutorialEnable == false || isPlaying == false)
                return;

            var action = tutorialInfo.Actions[currentIndex];
            if (msg.ItemButton is EraserButton && action.Condition == TutorialClearCondition.SelectEraser)
                EndTutorial();

            if (msg.ItemButton is ScissorsButton && action.Condition == TutorialClearCondition.SelectScissors)
                EndTutorial();

            if (msg.ItemButton is HammerButton && action.Condition == TutorialClearCondition.SelectHammer)
                EndTutorial();
        }

        /// <summary>
        /// Any Use condition ends on a finished item use, whichever item was used.
        /// </summary>
        [Handler]
        private void Handler(ItemModule.UseFinished msg)
        {
            if (isTutorialEnable == false)
                return;

            if (isPlaying)
            {
                var action = tutorialInfo.Actions[currentIndex];
                if (action.Condition == TutorialClearCondition.UseEraser
                    || action.Condition == TutorialClearCondition.UseScissors
                    || action.Condition == TutorialClearCondition.UseHammer)
                    EndTutorial();
            }
        }

        /// <summary>
        /// TimerChore compares each action's WaitForScene with this index, so an action waits until
        /// the director reaches its scene.
        /// </summary>
        [Handler]
        private void Handler(StageDirectorModule.SceneIndexChanged msg)
        {
            if (isTutorialEnable == false)
                return;

            currentSceneIndex = msg.SceneIndex;
        }

        /// <summary>
        /// Stops TimerChore from advancing. The tutorial is recorded as cleared if the stage was
        /// cleared, or if the tutorial is marked TurnOver even when the stage was not cleared.
        /// </summary>
        [Handler]
        private void Handler(Stage.Finished msg)
        {
            if (isTutorialEnable == false)
                return;

            isStageFinished = true;

            if (tutorialInfo.TurnOver || msg.IsCleared)
                AddTutorialCleared();
        }

        /// <summary>
        /// A reserved clear pauses progression just like a finished stage.
        /// </summary>
        [Handler]
        private void Handler(Stage.ClearReserved msg)
        {
            if (isTutorialEnable == false)
                return;

            isStageFinished = true;
        }

        /// <summary>
        /// Continuing after the finish lets TimerChore progress again; this handler does not check
        /// isTutorialEnable.
        /// </summary>
        [Handler]
        private void Handler(StageFinishDirect.StageContinued msg)
        {
            isStageFinished = false;
        }

        /// <summary>
        /// Checks whether the next action's PlayableColorObjectiveNotExist start condition is met.
        /// The flag is set only when none of the adviser's matchable cells holds a color tile whose
        /// color is a ColorObjective's color. For example, with a red objective, any matchable red
        /// tile leaves the flag unset. Once set, the flag stays set until EndTutorial clears it.
        /// </summary>
        [Handler]
        private void Handler(Adviser.AdviseInfoUpdated msg)
        {
            if (isTutorialEnable == false)
                return;

            if (HasNextTutorial() == false)
                return;

            var action = tutorialInfo.Actions[currentIndex];

            if (action.StartCondition == TutorialStartCondition.PlayableColorObjectiveNotExist)
            {
                // The set is created once and then cleared and reused on each update.
                if (tempTileColors == null)
                    tempTileColors = new HashSet<TileColor>();
                else
                    tempTileColors.Clear();

                // 목표칸 중 하나의 색깔이라도 겹치면 안 됨
                foreach (var o in EntitySystem.Enumerable<Objective>())
                {
                    if (o is ColorObjective co)
                        tempTileColors.Add(co.ObjectiveColor);
                }

                var infos = adviser.GetMatchableCells();
                foreach (var info in infos)
                {
                    if (grid.GetTile(info, false) is ColorTile ct && tempTileColors.Contains(ct.TileColor))
                        return;
                }

                isStartConditionCleared = true;
            }
        }

        /// <summary>
        /// Every query handler here returns true. When no tutorial is loaded or every action is
        /// done, the condition is None, so the reply depends only on the flags.
        /// </summary>
        [Melvezo.Handler]
        private bool Handler(EraserUsableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsUsable = isTutorialDelay == false && isWaitForStable == false && (
                                isControlRestrict == false || condition == TutorialClearCondition.SelectEraser);
            return true;
        }

        [Melvezo.Handler]
        private bool Handler(ScissorsUsableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsUsable = isTutorialDelay == false && isWaitForStable == false && (
                                isControlRestrict == false || condition == TutorialClearCondition.SelectScissors);
            return true;
        }

        [Melvezo.Handler]
        private bool Handler(HammerUsableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsUsable = isTutorialDelay == false && isWaitForStable == false && (
                                isControlRestrict == false || condition == TutorialClearCondition.SelectHammer);
            return true;
        }

        /// <summary>
        /// This is the only place the eraser cancel reply is decided; the three cancelable handlers
        /// differ only in the Use condition they test.
        /// </summary>
        [Melvezo.Handler]
        private bool Handler(EraserCancelableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsCancelable = condition != TutorialClearCondition.UseEraser;

            return true;
        }

        [Melvezo.Handler]
        private bool Handler(ScissorsCancelableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsCancelable = condition != TutorialClearCondition.UseScissors;

            return true;
        }

        [Melvezo.Handler]
        private bool Handler(HammerCancelableQuery qry)
        {
            var condition = TutorialClearCondition.None;
            if (tutorialInfo != null && currentIndex < tutorialInfo.Actions.Count)
                condition = tutorialInfo.Actions[currentIndex].Condition;

            qry.IsCancelable = condition != TutorialClearCondition.UseHammer;

            return true;
        }

        /// <summary>
        /// Coordinates must be measured before any drawing, because every draw method scales by the
        /// per-cell UI sizes. Match and Use actions set isWaitForStable, so after they end the next
        /// action waits for Stage.Stabled.
        /// </summary>
        public void BeginTutorial()
        {
            if (HasNextTutorial() == false)
                return;

            InitCoordinateInfo();

            var action = tutorialInfo.Actions[currentIndex];
            if (action == null)
                return;

            if (action.Condition == TutorialClearCondition.Match
                || action.Condition == TutorialClearCondition.UseEraser
                || action.Condition == TutorialClearCondition.UseScissors
                || action.Condition == TutorialClearCondition.UseHammer)
                isWaitForStable = true;

            // The timer restarts at zero, so both WaitingTime and TouchTutorialWaitSeconds are
            // measured from the start of this action.
            isPlaying = true;
            ResetPointer();
            timer = 0f;

            SoundModule.PlaySound(TUTORIAL_SOUND, 1f, 0f);

            // Each step reads the same action at currentIndex and reuses its own message instance.
            Focusing();
            Recommend();
            Control();
            FixAimTarget();
            DrawTextBoxes();
            DrawImages();
            DrawArrows();
            DrawHands();
            DispatchItemTutorialMsg();
        }

        /// <summary>
        /// Undoes everything BeginTutorial set up and keeps the action's DelayAfter for TimerChore.
        /// It then advances to the next action and clears the start condition so that action must
        /// meet its own start condition again.
        /// </summary>
        public void EndTutorial()
        {
            var action = tutorialInfo.Actions[currentIndex];
            if (action == null)
                return;

            focusingEndMsg.Dispatch();
            drawArrowEndMsg.Dispatch();
            isControlRestrict = false;
            restrictControlEndMsg.Dispatch();
            itemTutorialEndMsg.Dispatch();
            CleanUpPrefabs();

            delayAfterAction = action.DelayAfter;

            ResetPointer();
            isPlaying = false;
            isStartConditionCleared = false;
            currentIndex++;

            // For example, a final Touch action with DelayAfter 0 sets StartAdvise to true. A
            // final Match action does not, because it still waits for the board to stabilize.
            if (HasNextTutorial() == false
                && delayAfterAction <= 0f
                && action.Condition != TutorialClearCondition.Match
                && action.Condition != TutorialClearCondition.UseEraser
                && action.Condition != TutorialClearCondition.UseScissors
                && action.Condition != TutorialClearCondition.UseHammer)
                recommendEndMsg.StartAdvise = true;
            else
                recommendEndMsg.StartAdvise = false;

            recommendEndMsg.Dispatch();
            // isWaitForStable is set in BeginTutorial for Match and Use actions, so the wait begin
            // message pairs with the end message sent by the Stabled handler.
            if (isWaitForStable)
                tutorialWaitForStableBegin.Dispatch();
        }

        /// <summary>
        /// Returns false when no tutorial is loaded, the tutorial is disabled, or currentIndex has
        /// reached the end of Actions.
        /// </summary>
        public bool HasNextTutorial()
        {
            if (tutorialInfo == null || isTutorialEnable == false)
                return false;

            if (currentIndex < tutorialInfo.Actions.Count)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true when the next action is allowed at or before the given scene. For example,
        /// WaitForScene 2 is accepted for sceneIndex 2 or higher.
        /// </summary>
        public bool HasNextTutorial(int sceneIndex)
        {
            if (HasNextTutorial() == false)
                return false;

            if (tutorialInfo.Actions[currentIndex].WaitForScene <= sceneIndex)
                return true;

            return false;
        }

        /// <summary>
        /// The tutorial is disabled under Scouter or auto-play, or if any of the ClearedStageId
        /// entries is already cleared. A missing stage id or stage row enables it; otherwise it
        /// stays enabled only while the row's TutorialGimmick is not yet cleared.
        /// </summary>
        public bool IsTutorialEnable()
        {
            if (Scouter.IsActive() || ScouterOptions.EnableAutoPlay)
                return false;

            foreach (var clearedStageId in tutorialInfo.ClearedStageId)
            {
                if (Tutorial.IsTutorialCleared(clearedStageId) || Tutorial.IsMainStageCleared(clearedStageId))
                    return false;
            }

            if (stageData.PlayInfo.StageId.IsNullOrEmpty())
                return true;

            var stageRow = GameDB.StageTable.Find(stageData.PlayInfo.StageId);
            if (stageRow == null)
                return true;

            if (Tutorial.IsTutorialGimmickCleared(stageRow.TutorialGimmick) || Tutorial.IsMainStageTutorialGimmickCleared(stageRow.TutorialGimmick))
                return false;

            return true;
        }

        private void Focusing()
        {
            var action = tutorialInfo.Actions[currentIndex];
            focusingBeginMsg.Cells.Clear();
            focusingBeginMsg.Cells.AddRange(action.HighlightCells);
            focusingBeginMsg.HighlightActionCount = action.HighlightActionCount;
            focusingBeginMsg.HighlightObjectiveGroup = action.HighlightObjectiveGroup;
            focusingBeginMsg.HighlightEraserButton = action.HighlightEraserButton;
            focusingBeginMsg.HighlightScissorsButton = action.HighlightScissorsButton;
            focusingBeginMsg.HighlightHammerButton = action.HighlightHammerButton;
            focusingBeginMsg.Dispatch();
        }

        /// <summary>
        /// Converts each recommend's direction index into an offset through DIRECTIONS_WITH_CENTER.
        /// </summary>
        private void Recommend()
        {
            var action = tutorialInfo.Actions[currentIndex];
            recommendBeginMsg.Cells.Clear();
            foreach (var recommend in action.Recommends)
            {
                var dir = StageTutorialInfo.DIRECTIONS_WITH_CENTER[recommend.Direction];
                recommendBeginMsg.Cells.Add(recommend.Position, dir);
            }

            recommendBeginMsg.Dispatch();
        }

        /// <summary>
        /// Each arrow sits one cell away from the target cell's center in its direction. The y
        /// offset is negated, matching InitCoordinateInfo, which measures uiCellHeight from a
        /// downward step. The scale fits the prefab to one cell: a rect 150 wide with 75 units per
        /// cell gives a scale of 0.5.
        /// </summary>
        private void DrawArrows()
        {
            var action = tutorialInfo.Actions[currentIndex];
            foreach (var arrow in action.Arrows)
            {
                var go = PrefabPool.Spawn(ARROW_PATH, "UIRoot/StageTutorialCanvas", "Arrow");
                var dir = StageTutorialInfo.DIRECTIONS[arrow.Direction];
                var pos = CellToUI((arrow.Position.ToVector2() + Vector2.one * 0.5f).ToVector3XY());
                go.transform.SetPositionXY(pos.ToVector2XY() + new Vector2(dir.x * uiCellWidth, -dir.y * uiCellHeight));
                // Rotate adds to the current rotation; DirToRotation minus 90 gives, for example,
                // -90 for Top and 180 for Right.
                go.transform.Rotate(Vector3.forward, DirToRotation(dir) - 90f);
                var rect = go.GetComponent<RectTransform>().rect;
                var size = Vector3.one;
                go.transform.SetLocalScaleXY(size.x / (rect.width / uiRectWidthPerCell), size.y / (rect.height / uiRectHeightPerCell));
                go.SetActive(true);
                arrows.Add(go);
            }

            drawArrowBeginMsg.ActionCount = action.ActionCountArrow;
            drawArrowBeginMsg.EraserButton = action.EraserButtonArrow;
            drawArrowBeginMsg.ScissorsButton = action.ScissorsButtonArrow;
            drawArrowBeginMsg.HammerButton = action.HammerButtonArrow;
            drawArrowBeginMsg.Dispatch();
        }

        /// <summary>
        /// Hands are scaled to 1.2 cells and reset to identity before the 30 degree tilt, because
        /// Rotate is relative to the current rotation. Each hand gets its own HandChore, kept in
        /// handChores so CleanUpPrefabs can stop it.
        /// </summary>
        private void DrawHands()
        {
            var action = tutorialInfo.Actions[currentIndex];
            foreach (var hand in action.Hands)
            {
                var go = PrefabPool.Spawn(HAND_PATH, "UIRoot/StageTutorialCanvas", "Hand");
                var pos = hand.Position;
                var dir = StageTutorialInfo.DIRECTIONS_WITH_CENTER[hand.Direction];
                var rect = go.GetComponent<RectTransform>().rect;
                var size = Vector3.one * 1.2f;
                go.transform.SetLocalScaleXY(size.x / (rect.width / uiRectWidthPerCell), size.y / (rect.height / uiRectHeightPerCell));
                go.transform.localRotation = Quaternion.identity;
                go.transform.Rotate(Vector3.forward, 30f);
                go.SetActive(true);
                hands.Add(go);

                handChores.Add(Chore.Execute(HandChore, go, pos, dir));
            }
        }

        /// <summary>
        /// Effects spawned by the hand chores are kept here so CleanUpPrefabs can despawn any that
        /// are still playing when an action ends.
        /// </summary>
        private List<FXPlayer> handEffects = new List<FXPlayer>();

        /// <summary>
        /// Animates a hand until CleanUpPrefabs stops it. A zero direction shows a tap on the cell
        /// and repeats every 1.05s after a first 0.15s. Any other direction shows a press on the
        /// cell and a drag to the neighboring cell, repeating every 1.0s (0.2 + 0.15 + 0.45 + 0.2).
        /// </summary>
        private IEnumerator HandChore(GameObject hand, PointI pos, PointI dir)
        {
            // Adding 0.5 aims at the center of the cell, which CellToUI expects.
            var fromPos = CellToUI((pos.ToVector2() + Vector2.one * 0.5f).ToVector3XY());

            var shortPinger = hand.FindChild("Short");
            var longPinger = hand.FindChild("Long");

            if (dir == PointI.Zero)
            {
                // 터진다
                hand.transform.SetPositionXY(fromPos.ToVector2XY());
                longPinger.SetActive(true);
                shortPinger.SetActive(false);

                yield return WaitFor.GameSeconds(0.15f);

                while (true)
                {
                    longPinger.SetActive(false);
                    shortPinger.SetActive(true);

                    // The FX renderers take the canvas sorting order so they draw in the tutorial
                    // layer, and moving the FX to first sibling draws it behind the other canvas
                    // children.
                    var fx = FXPlayer.Spawn("FX/Prefab/Fx_touch_up", fromPos, 0f, 100, parent: "UIRoot/StageTutorialCanvas");
                    if (fx != null)
                    {
                        fx.Fx.SetPositionXY(fromPos);
                        fx.Fx.SetAsFirstSibling();
                        var frs = fx.Fx.GetComponentsInChildren<Renderer>();
                        foreach (var fr in frs)
                            fr.sortingOrder = canvas.sortingOrder;
                        fx.Run();
                        handEffects.Add(fx);
                    }
                    yield return WaitFor.GameSeconds(0.15f);

                    longPinger.SetActive(true);
                    shortPinger.SetActive(false);

                    yield return WaitFor.GameSeconds(0.15f);

                    longPinger.SetActive(false);
                    shortPinger.SetActive(true);

                    yield return WaitFor.GameSeconds(0.15f);

                    longPinger.SetActive(true);
                    shortPinger.SetActive(false);

                    yield return WaitFor.GameSeconds(0.6f);
                    // The effect from this cycle is despawned and dropped from handEffects before
                    // the next cycle spawns a new one.
                    if (fx != null)
                    {
                        handEffects.Remove(fx);
                        fx.Despawn();
                    }
                }
            }
            else
            {
                // Target is the center of the neighboring cell reached by adding the direction to
                // the start cell.
                var toPos = CellToUI(((pos + dir).ToVector2() + Vector2.one * 0.5f).ToVector3XY());

                while (true)
                {
                    // A 에서 클릭, B 로 드래그
                    hand.transform.SetPositionXY(fromPos.ToVector2XY());
                    longPinger.SetActive(true);
                    shortPinger.SetActive(false);

                    yield return WaitFor.GameSeconds(0.2f);

                    longPinger.SetActive(false);
                    shortPinger.SetActive(true);

                    yield return WaitFor.GameSeconds(0.15f);

                    var fx = FXPlayer.Spawn("FX/Prefab/Fx_touch_drag", fromPos, 0f, 85, parent: "UIRoot/StageTutorialCanvas");
                    if (fx != null)
                    {
                        // The drag effect is centered halfway between the two cells. Its rotation
                        // is reset, then turned 180 for Right, 90 for Bottom and 270 for Top; any
                        // other direction keeps rotation 0.
                        fx.Fx.SetPositionXY((fromPos + toPos) / 2f);
                        fx.Fx.SetAsFirstSibling();
                        fx.Fx.localRotation = Quaternion.identity;
                        if (dir == PointI.Right)
                            fx.Rotate(180f);
                        else if (dir == PointI.Bottom)
                            fx.Rotate(90f);
                        else if (dir == PointI.Top)
                            fx.Rotate(270f);

                        var frs = fx.Fx.GetComponentsInChildren<Renderer>();
                        foreach (var fr in frs)
                            fr.sortingOrder = canvas.sortingOrder;

                        fx.Run();
                        handEffects.Add(fx);
                    }
                    // The 0.45s slide is timed on Unity frame time and moved linearly each frame,
                    // while the pauses around it use game seconds.
                    var tracker = TimeTracker.Create(0.45f, ClockType.UnityFrameTime);
                    while (tracker.IsIntervalOver == false)
                    {
                        var t = Easing.Linear(tracker.IntervalRate01);
                        hand.transform.SetPositionXY(Vector2.LerpUnclamped(fromPos, toPos, t));
                        yield return WaitFor.Update();
                    }

                    yield return WaitFor.GameSeconds(0.2f);
                    if (fx != null)
                    {
                        handEffects.Remove(fx);
                        fx.Despawn();
                    }
                }
            }
        }

        /// <summary>
        /// Every action restricts controls. While the restriction holds, item usable queries are
        /// true only for the item named by a Select condition, until EndTutorial lifts it.
        /// </summary>
        private void Control()
        {
            // 튜토리얼 상태 업데이트
            var action = tutorialInfo.Actions[currentIndex];

            isControlRestrict = true;

            restrictControlBeginMsg.ControlCells.Clear();
            restrictControlBeginMsg.ControlCells.AddRange(action.ControlCells);
            restrictControlBeginMsg.ProhibitSwap = action.ProhibitSwap;
            restrictControlBeginMsg.ProhibitBurst = action.ProhibitBurst;
            restrictControlBeginMsg.Dispatch();
        }

        /// <summary>
        /// Publishes the action's AimTargetCells; the message is sent even when the list is empty.
        /// </summary>
        private void FixAimTarget()
        {
            var action = tutorialInfo.Actions[currentIndex];
            fixAimTargetUpdatedMsg.Cells.Clear();
            fixAimTargetUpdatedMsg.Cells.AddRange(action.AimTargetCells);
            fixAimTargetUpdatedMsg.Dispatch();
        }

        /// <summary>
        /// Each box is centered on its cell rectangle, Position plus half of Size, and sized in
        /// cells times canvas units per cell. For any partner other than PartnerCharacter.Jamie,
        /// the text key's "tutorial_" prefix is replaced with "tutorial_jerome_" before lookup.
        /// </summary>
        private void DrawTextBoxes()
        {
            var action = tutorialInfo.Actions[currentIndex];

            foreach (var textBox in action.TextBoxes)
            {
                // TutorialCharacterId is static, so it is set from the current partner before each
                // box is spawned.
                TutorialTextBox.TutorialCharacterId = stageData.PlayInfo.Partner.ToString().ToLower();

                var go = PrefabPool.Spawn(TEXT_BOX_PATH, "UIRoot/StageTutorialCanvas", "TutorialTextBox");
                var tb = go.GetComponent<TutorialTextBox>();
                var text = stageData.PlayInfo.Partner == MT.Common.PartnerCharacter.Jamie ? textBox.Text : textBox.Text.Replace("tutorial_", "tutorial_jerome_");
                tb.SetText(I18N.GetText(text), CalculateFontSizeRate());
                tb.SetRect(textBox.Size.x * uiRectWidthPerCell, textBox.Size.y * uiRectHeightPerCell);
                tb.SetTouchEnable(false);
                tb.SetCharacterSortingOrder(canvas.sortingOrder + 1);
                var pos = CellToUI((textBox.Position.ToVector2() + textBox.Size.ToVector2() * 0.5f).ToVector3XY());
                go.transform.SetPositionXY(pos);
                go.SetActive(true);
                tb.SetCursorBlink(true);
                tb.PlayTween();
                textBoxes.Add(go);
            }
        }

        /// <summary>
        /// Each image is centered on its cell rectangle and scaled to span Size cells, with its
        /// sprite taken from the action.
        /// </summary>
        private void DrawImages()
        {
            var action = tutorialInfo.Actions[currentIndex];

            foreach (var image in action.Images)
            {
                var go = PrefabPool.Spawn(IMAGE_PATH, "UIRoot/StageTutorialCanvas", "Image");
                var pos = CellToUI((image.Position.ToVector2() + image.Size.ToVector2() * 0.5f).ToVector3XY());
                go.transform.SetPositionXY(pos);
                var rect = go.GetComponent<RectTransform>().rect;
                go.transform.SetLocalScaleXY(image.Size.x / (rect.width / uiRectWidthPerCell),
                    image.Size.y / (rect.height / uiRectHeightPerCell));
                var img = go.GetComponent<Image>();
                img.sprite = action.GetSprite(image.SpritePath);
                go.SetActive(true);
                images.Add(go);
            }
        }

        /// <summary>
        /// Only the three Select and three Use conditions produce an item tutorial begin message;
        /// other conditions send nothing.
        /// </summary>
        private void DispatchItemTutorialMsg()
        {
            var action = tutorialInfo.Actions[currentIndex];
            if (action.Condition == TutorialClearCondition.SelectEraser
                || action.Condition == TutorialClearCondition.SelectScissors
                || action.Condition == TutorialClearCondition.SelectHammer
                || action.Condition == TutorialClearCondition.UseEraser
                || action.Condition == TutorialClearCondition.UseScissors
                || action.Condition == TutorialClearCondition.UseHammer)
            {
                itemTutorialBeginMsg.Condition = action.Condition;
                itemTutorialBeginMsg.Dispatch();
            }
        }

        /// <summary>
        /// Takes a cell coordinate where adding 0.5 gives the cell center, and removes that half
        /// cell before Coordinates.CellToWorld. It then maps stage world to stage viewport, and
        /// that viewport point to UI camera world space.
        /// </summary>
        private Vector3 CellToUI(Vector3 cell)
        {
            var worldPos = Coordinates.CellToWorld(cell - Vector2.one.ToVector3XY() * 0.5f, 0f);
            var viewportPos = stageCameraController.Camera.WorldToViewportPoint(worldPos);
            return uiCamera.ViewportToWorldPoint(viewportPos);
        }

        /// <summary>
        /// Inverse of CellToUI: it maps a UI point back to the cell under it and returns that
        /// cell's center, adding 0.5 on each axis.
        /// </summary>
        private Vector3 UIToCell(Vector3 pos)
        {
            // UI Camera 공간에서 Stage Camera 공간으로 대응
            var viewportPos = uiCamera.WorldToViewportPoint(pos);
            var worldPos = stageCameraController.Camera.ViewportToWorldPoint(viewportPos);
            return Coordinates.WorldToCell(worldPos).ToVector2() + Vector2.one * 0.5f;
        }

        /// <summary>
        /// The preset file must be a JSON object whose "templates" property is an array of
        /// StageTutorialAction entries.
        /// </summary>
        public const string TEMPLATES_PATH = "Assets/MT/Resources/Stage/StageEditorTutorialActionPreset.json";

        const string TUTORIAL_SOUND = "show_help";

        const string ARROW_PATH = "UI/TutorialArrow";
        const string HAND_PATH = "UI/TutorialHand";
        const string TEXT_BOX_PATH = "UI/TutorialTextBox";
        const string IMAGE_PATH = "UI/TutorialImage";

        /// <summary>
        /// Cell width in canvas units that corresponds to a font rate of 1. For example, 90 units
        /// per cell gives a rate of 1.2.
        /// </summary>
        const float FONT_SIZE_BASED_CELL_SIZE = 75f;

        List<StageTutorialAction> templates = new List<StageTutorialAction>();
        /// <summary>
        /// The working list of actions after Clone and template application; all indexing by
        /// currentIndex reads this list.
        /// </summary>
        StageTutorialInfo tutorialInfo;
        bool isCoodinatesInitialized;

        /// <summary>
        /// Runs once per setup. It measures one cell in UI world units by mapping unit steps,
        /// counts how many cells fit across the UI viewport, and divides the canvas rect by that
        /// count. For example, a canvas 1080 wide showing 9 cells gives 120 units per cell.
        /// </summary>
        void InitCoordinateInfo()
        {
            if (isCoodinatesInitialized)
                return;
            isCoodinatesInitialized = true;
            uiCellWidth = CellToUI(Vector3.right).x - CellToUI(Vector3.zero).x;
            uiCellHeight = CellToUI(Vector3.down).y - CellToUI(Vector3.zero).y;

            // UI 캔버스에 그려질 셀 갯수 계산
            var p0 = uiCamera.ViewportToWorldPoint(Vector2.zero.ToVector3XY());
            var p1 = uiCamera.ViewportToWorldPoint(Vector2.one.ToVector3XY());
            var viewPos = p1 - p0;
            var rect = canvas.GetComponent<RectTransform>().rect;
            uiRectWidthPerCell = rect.width / (viewPos.x / uiCellWidth);
            uiRectHeightPerCell = rect.height / (viewPos.y / uiCellHeight);
        }

        /// <summary>
        /// A tutorial exists only when tutorials are switched on, the stage group is not "Repeat",
        /// and the stage has at least one action.
        /// </summary>
        private bool IsTutorialExist()
        {
            if (TutorialOptions.IsTutorialOn == false)
                return false;

            if (stageData.PlayInfo.Group == "Repeat")
                return false;

            return 0 < stageData.StageTutorialInfo.Actions.Count;
        }

        /// <summary>
        /// Index of the running or next action. It equals Actions.Count once every action has
        /// ended.
        /// </summary>
        private int currentIndex;
        private int currentSceneIndex;

        bool isPlaying;
        bool isWaitForStable;
        bool isTutorialDelay;
        bool isControlRestrict;

        /// <summary>
        /// Accumulates Time.deltaTime on every TimerChore frame, even while paused or idle.
        /// BeginTutorial resets it.
        /// </summary>
        private float timer;
        [Managed]
        private Chore timerChore;

        /// <summary>
        /// The current action's DelayAfter, kept by EndTutorial. TimerChore waits for it once and
        /// then zeroes it.
        /// </summary>
        private float delayAfterAction;

        bool isTutorialEnable;

        // 씬 진행 완료 상태
        bool isStartConditionCleared;
        /// <summary>
        /// Set when the stage finishes or a clear is reserved, and cleared when play continues.
        /// While it is set, TimerChore neither ends nor starts any action.
        /// </summary>
        bool isStageFinished;
        /// <summary>
        /// Makes sure DelayedDeployBoosters is sent only once per setup.
        /// </summary>
        bool isBoosterDeployed;

        /// <summary>
        /// The next two fields are UI world units per cell, measured in InitCoordinateInfo.
        /// uiCellHeight comes from a downward step.
        /// </summary>
        private float uiCellHeight;
        private float uiCellWidth;
        /// <summary>
        /// Canvas rect units per cell, used to scale prefabs and to size text and fonts.
        /// </summary>
        private float uiRectWidthPerCell;
        private float uiRectHeightPerCell;

        /// <summary>
        /// Each message type has one reused instance, so list fields must be cleared before they
        /// are refilled.
        /// </summary>
        private FocusingBegin focusingBeginMsg = new FocusingBegin();
        private FocusingEnd focusingEndMsg = new FocusingEnd();
        private RecommendBegin recommendBeginMsg = new RecommendBegin();
        private RecommendEnd recommendEndMsg = new RecommendEnd();
        private RestrictControlBegin restrictControlBeginMsg = new RestrictControlBegin();
        private RestrictControlEnd restrictControlEndMsg = new RestrictControlEnd();
        private DrawArrowBegin drawArrowBeginMsg = new DrawArrowBegin();
        private DrawArrowEnd drawArrowEndMsg = new DrawArrowEnd();
        private ItemTutorialBegin itemTutorialBeginMsg = new ItemTutorialBegin();
        private ItemTutorialEnd itemTutorialEndMsg = new ItemTutorialEnd();
        private FixAimTargetUpdated fixAimTargetUpdatedMsg = new FixAimTargetUpdated();
        private TutorialDelayBegin tutorialDelayBegin = new TutorialDelayBegin();
        private TutorialDelayEnd tutorialDelayEnd = new TutorialDelayEnd();
        private TutorialWaitForStableBegin tutorialWaitForStableBegin = new TutorialWaitForStableBegin();
        private TutorialWaitForStableEnd tutorialWaitForStableEnd = new TutorialWaitForStableEnd();

        /// <summary>
        /// Prefabs spawned for the current action, despawned together in CleanUpPrefabs.
        /// </summary>
        List<GameObject> arrows = new List<GameObject>();
        List<GameObject> hands = new List<GameObject>();
        List<Chore> handChores = new List<Chore>();
        List<GameObject> textBoxes = new List<GameObject>();
        List<GameObject> images = new List<GameObject>();

        HashSet<TileColor> tempTileColors;

        /// <summary>
        /// Returns without loading if the preset text is missing. Otherwise it replaces the
        /// template list with the entries of the "templates" array, in file order.
        /// </summary>
        void LoadTemplates()
        {
            var text = ResourcesEx.LoadText(TEMPLATES_PATH);
            if (text == null)
                return;

            using (var sr = new StringReader(text))
            using (var jtr = new JsonTextReader(sr))
            {
                jtr.Read();
                jtr.StartObject();

                templates.Clear();
                jtr.PropertyName("templates");
                jtr.StartArray();
                while (jtr.TryEndArray() == false)
                {
                    var template = new StageTutorialAction();
                    template.Deserialize(jtr);
                    templates.Add(template);
                }

                jtr.EndObject();
            }
        }

        /// <summary>
        /// Returns the first template with a matching Id, or null if there is none.
        /// </summary>
        private StageTutorialAction FindTemplate(string id)
        {
            foreach (var template in templates)
                if (template.Id == id)
                    return template;

            return null;
        }

        /// <summary>
        /// Actions that name a template have it applied while the copy is built, which is why
        /// templates must be loaded first.
        /// </summary>
        void LoadTutorial(StageTutorialInfo t)
        {
            tutorialInfo = t.Clone();
            foreach (var action in tutorialInfo.Actions)
            {
                if (action.HasTemplate())
                    action.ApplyTemplate(FindTemplate(action.TemplateId));
            }
        }

        /// <summary>
        /// Converts a direction into degrees for DrawArrows: Top 0, Left 90, Bottom 180, Right 270.
        /// Any other value gives 0.
        /// </summary>
        float DirToRotation(PointI dir)
        {
            if (dir == PointI.Top)
                return 0f;
            if (dir == PointI.Left)
                return 90f;
            if (dir == PointI.Bottom)
                return 180f;
            if (dir == PointI.Right)
                return 270f;
            return 0f;
        }

        /// <summary>
        /// Hand chores are cleaned up before the hands they animate. Any leftover hand effects are
        /// despawned at once and the list is emptied.
        /// </summary>
        void CleanUpPrefabs()
        {
            Smart.Cleanup(ref arrows);
            Smart.Cleanup(ref handChores);
            Smart.Cleanup(ref hands);
            Smart.Cleanup(ref textBoxes);
            Smart.Cleanup(ref images);

            foreach (var fx in handEffects)
                fx.Despawn(0f);
            handEffects.Clear();
        }

        /// <summary>
        /// Drives the whole sequence, one pass per frame. While an action plays, it checks the
        /// Waiting timeout. Between actions, it runs DelayAfter, deploys boosters once, and starts
        /// the next action when its scene, stable wait, start condition and DelayBefore allow. The
        /// coroutine ends after the last action.
        /// </summary>
        IEnumerator TimerChore()
        {
            while (true)
            {
                timer += Time.deltaTime;

                // A finished stage freezes progression, but the timer above keeps counting.
                if (isStageFinished)
                {
                    yield return WaitFor.Update();
                    continue;
                }

                if (isPlaying)
                {
                    if (tutorialInfo.Actions.Count <= currentIndex)
                        yield break;

                    var action = tutorialInfo.Actions[currentIndex];
                    if (action == null)
                        yield break;

                    // For example, with WaitingTime 3 the action ends on the first frame where the
                    // timer exceeds 3.
                    if (action.Condition == TutorialClearCondition.Waiting && action.WaitingTime < timer)
                        EndTutorial();
                }
                else
                {
                    // During this wait isTutorialDelay blocks item use. StartAdvise tells
                    // listeners whether this was the last action.
                    if (0f < delayAfterAction)
                    {
                        tutorialDelayBegin.Dispatch();
                        isTutorialDelay = true;
                        yield return WaitFor.Seconds(delayAfterAction);
                        delayAfterAction = 0f;
                        tutorialDelayEnd.StartAdvise = (HasNextTutorial() == false);
                        tutorialDelayEnd.Dispatch();
                        isTutorialDelay = false;
                    }
                    else
                        yield return WaitFor.Update();

                    // Boosters deploy once no scene-0 action remains, meaning the actions are done
                    // or the next one waits for a later scene. The deploy waits for any pending
                    // stable wait first.
                    if (isBoosterDeployed == false && HasNextTutorial(0) == false)
                    {
                        while (isWaitForStable)
                            yield return WaitFor.Update();

                        isBoosterDeployed = true;
                        new StageEnterDirect.DelayedDeployBoosters().Dispatch();
                    }

                    // All actions are done, so the coroutine ends.
                    if (HasNextTutorial() == false)
                        break;
                
                    var action = tutorialInfo.Actions[currentIndex];
                    if (action == null)
                        continue;

                    // The next action starts only after the board is stable, its scene has been
                    // reached, and its start condition is None or was met by the AdviseInfoUpdated
                    // handler.
                    if (isWaitForStable == false && action.WaitForScene <= currentSceneIndex)
                    {
                        if (action.StartCondition == TutorialStartCondition.None || isStartConditionCleared == true)
                        {
                            // A DelayBefore wait is bracketed by delay messages, and item use is
                            // blocked while it runs.
                            if (0f < action.DelayBefore)
                            {
                                tutorialDelayBegin.Dispatch();
                                isTutorialDelay = true;
                                yield return WaitFor.Seconds(action.DelayBefore);
                                tutorialDelayEnd.Dispatch();
                                isTutorialDelay = false;
                            }

                            BeginTutorial();
                        }
                    }
                }

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// Records the stage as cleared and, when the stage row exists, also records its
        /// TutorialGimmick.
        /// </summary>
        private void AddTutorialCleared()
        {
            Tutorial.AddTutorialCleared(stageData.PlayInfo.StageId);
            var stageRow = GameDB.StageTable.Find(stageData.PlayInfo.StageId);
            if (stageRow != null)
                Tutorial.AddTutorialGimmickCleared(stageRow.TutorialGimmick);
        }

        /// <summary>
        /// For example, 75 units per cell gives 1.0 and 60 gives 0.8.
        /// </summary>
        private float CalculateFontSizeRate()
        {
            return uiRectWidthPerCell / FONT_SIZE_BASED_CELL_SIZE;
        }

        /// <summary>
        /// Restores float.MinValue, which means no press has been recorded.
        /// </summary>
        private void ResetPointer()
        {
            pointerDownTime = float.MinValue;
        }
    }
}
