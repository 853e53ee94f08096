/*
 * Runs the town-screen tutorial as a chain of steps. On registration it picks a starting Kind from
 * the tutorial option, the stage number and story progress, then sends a Begin message. Its own
 * handler turns that message into menu visibility and enable calls, a stage start, or a focus
 * overlay. A Done message closes the current step through EndTutorial, records it as cleared by
 * its enum name and advances through NextTutorial, while a Play message jumps straight to a given
 * Kind. Cutscene results from StoryQuest feed Done or Play, and taps or TutorialEndCall finish the
 * focus steps, all sharing CurrentKind, tutorialObjects and playTutorialChore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// <para>*The rule of [TownMenu.SetVisibleCall.Tag] : TownTutorial.ToString()</para>
    /// </summary>
    public class TownTutorial : Module
    {
        [Injection] private StoryQuest storyQuest = default;
        [Injection] private ToyModule toyModule = default;

        [SceneObject("UIRoot/Camera")] private Camera cameraUI = default;
        [SceneObject("UIRoot/TownMenuCanvas/PlayStage/Center")] private Transform playStageCenter = default;
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/Center")] private Transform storyQuestCenter = default;
        [SceneObject("UIRoot/TownMenuCanvas/Wardrobe/Center")] private Transform wardrobeCenter = default;
        /// <summary>
        /// The same scene object supplies the canvas, whose sortingOrder places the text box, and
        /// its raycaster, which TutorialFocus turns off and EndTutorial turns back on.
        /// </summary>
        [SceneObject("UIRoot/TransitionCanvas")] private Canvas transitionCanvas = default;
        [SceneObject("UIRoot/TransitionCanvas")] private GraphicRaycaster transitionRaycaster = default;
        /// <summary>
        /// The dialog canvas and its background are activated in EndTutorial, and only when the
        /// FirstQuestStart step ends.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")] private RectTransform customDialogCanvasRt = default;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")] private RectTransform customDialogCanvasBg = default;

        /// <summary>
        /// Members are named roughly in the order the steps follow one another, but NextTutorial
        /// holds the actual links. None is the first member, so default(Kind) is None, which
        /// GetNextKind relies on when the module is missing.
        /// </summary>
        public enum Kind
        {
            None,
            FirstCutscene,
            FirstCutsceneEnd,
            SecondCutscene,
            FirstQuestReady,
            FirstQuestStart,
            FirstQuestSelect,
            SelectClothes,
            SelectClothesConfirm,
            WardrobeMenuFocusReady,
            WardrobeMenuFocusStart,
            SelectWardrobe,
            SelectWardrobeConfirm,
            QuestMenuFocusReady,
            QuestMenuFocusStart,
            StagePlayButtonReady,
            StagePlayButtonStart,
            PlayButtonSelect,
        }

        /// <summary>
        /// Names the step in progress, and None means no tutorial is running. CheckTutorial sets it
        /// on registration, the Done handler advances it and the Play handler replaces it.
        /// </summary>
        public Kind CurrentKind { get; protected set; }

        /// <summary>
        /// Highest stage at which IsEnableToPlay still allows StagePlayButtonReady; for stage 11
        /// the check 10 &lt; 11 refuses it.
        /// </summary>
        private const int PLAY_BUTTON_TUTORIAL_MAX_STAGE = 10;

        /// <summary>
        /// Overwritten from SyncResources in OnRegistered; CheckTutorial and IsEnableToPlay compare
        /// against it.
        /// </summary>
        private int currentStage = 1;

        public class Begin : MessageBase { public Kind Kind; }
        public class End : MessageBase { public Kind Kind; }
        /// <summary>
        /// Delay is waited in game seconds before the current step closes; new Done() leaves it at
        /// 0.
        /// </summary>
        public class Done : MessageBase { public float Delay; }
        /// <summary>
        /// Switches to Kind after Delay instead of following NextTutorial.
        /// </summary>
        public class Play : MessageBase { public Kind Kind; public float Delay; }
        public class TutorialEndCall : MessageBase { }

        /// <summary>
        /// Holds the chore that runs the focus overlay. FocusBottomMenuChore reassigns it to its
        /// inner TutorialFocus chore, and EndTutorial releases it.
        /// </summary>
        [Managed] private Chore playTutorialChore;

        /// <summary>
        /// Holds the arrow and text box spawned for a focus step, which are released in EndTutorial
        /// and on unregistering.
        /// </summary>
        private List<GameObject> tutorialObjects = new List<GameObject>();

        public override void OnRegistered()
        {
            // All town menus are disabled first; DispatchTutorial shows them again when no step
            // turns out to be active.
            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();

            // Order matters here: CheckTutorial needs the loaded stage number, and
            // DispatchTutorial needs the CurrentKind that CheckTutorial chose.
            LoadCurrentStage();

            CheckTutorial();

            DispatchTutorial();
        }

        public override void OnUnregistering()
        {
            // Releases any arrow or text box still spawned if the module goes away during a focus
            // step.
            Smart.Cleanup(ref tutorialObjects);

            base.OnUnregistering();
        }

        //-----------------------------------------------------------------------------
        // * Will work on both cases about current kind is there or nothing.
        //   You can consider as Begin new kind of tutorial driven by set cleared
        //
        [Handler]
        private IEnumerator Handler(Done msg)
        {
            yield return WaitFor.GameSeconds(msg.Delay);

            // EndTutorial, the End message and the clear record all run while CurrentKind still
            // names the finishing step, and only then does it advance. Example: a Done during
            // FirstQuestReady marks "FirstQuestReady" cleared, moves to FirstQuestStart, and that
            // step's Begin starts the story quest focus overlay.
            EndTutorial();

            new End { Kind = CurrentKind }.Dispatch();

            Tutorial.AddTutorialCleared(CurrentKind.ToString());

            // When NextTutorial returns None, DispatchTutorial still sends Begin with None and
            // shows all menus again.
            CurrentKind = NextTutorial();

            DispatchTutorial();
        }

        [Handler]
        private void Handler(TutorialEndCall msg)
        {
            // These four are the steps that show a focus overlay and wait for input; any other
            // step ignores this request.
            if (CurrentKind == Kind.FirstQuestStart || CurrentKind == Kind.StagePlayButtonStart
                || CurrentKind == Kind.QuestMenuFocusStart || CurrentKind == Kind.WardrobeMenuFocusStart)
            {
                new Done().Dispatch();
            }
        }

        [Handler]
        private void Handler(Begin msg)
        {
            // PlayTutorial does nothing for kinds without a branch, such as None or SelectClothes,
            // though the Begin message has already gone out.
            PlayTutorial(msg.Kind);
        }

        [Handler]
        private IEnumerator Handler(Play msg)
        {
            yield return WaitFor.GameSeconds(msg.Delay);
            
            // End goes out for the current step even when the check below refuses the new one, and
            // that step is neither recorded as cleared nor passed through EndTutorial here.
            new End { Kind = CurrentKind }.Dispatch();   // to adjust next tutorial smoothly

            // A refused request leaves CurrentKind unchanged.
            if (IsEnableToPlay(msg.Kind) == false)
            {
                yield break;
            }

            CurrentKind = msg.Kind;

            DispatchTutorial();  
        }

        [Handler]
        private IEnumerator Handler(StoryQuest.PlayCutsceneCompleted msg)
        {
            // Cutscene events are ignored entirely while the tutorial option is off.
            if (TutorialOptions.IsTutorialOn == false)
                yield break;

            // On failure CutscenePlayed does nothing, whatever the cutscene id.
            yield return CutscenePlayed(msg.CutsceneId, true);
        }

        [Handler]
        private IEnumerator Handler(StoryQuest.PlayCutsceneFailed msg)
        {
            if (TutorialOptions.IsTutorialOn == false)
                yield break;

            yield return CutscenePlayed(msg.CutsceneId, false);
        }

        /// <summary>
        /// A tap on the town panel finishes only StagePlayButtonStart or QuestMenuFocusStart, and
        /// only once the stored chore reports done, so taps while the overlay is still opening are
        /// ignored. FirstQuestStart and WardrobeMenuFocusStart end through TutorialEndCall instead.
        /// </summary>
        [Handler("TownCanvas/TownPanel")]
        private void Handler_PointerDown(Melvezo.InputAssistant.PointerDown msg)
        {
            if (playTutorialChore != null && playTutorialChore.IsDone)
            {
                if (CurrentKind == Kind.StagePlayButtonStart || CurrentKind == Kind.QuestMenuFocusStart)
                {
                    new Done().Dispatch();
                }
            }
        }

        public static TownTutorial GetModule()
        {
            return GameSystem.FindModule<TownTutorial>();
        }

        public static Kind GetCurrentKind()
        {
            var tutorial = GetModule();
            // A missing module is treated as no tutorial running.
            return tutorial != null ? tutorial.CurrentKind : Kind.None;
        }

        public static Kind GetNextKind()
        {
            // Stays None when the module is absent.
            var result = default(Kind);

            var tutorial = GetModule();
            if (tutorial != null)
                result = tutorial.NextTutorial();

            return result;
        }

        public static bool IsRunning()
        {
            return (GetCurrentKind() != Kind.None) ? true : false;
        }

        private void LoadCurrentStage()
        {
            currentStage = SyncResources.StageNumber;
        }

        private void CheckTutorial()
        {
			// The conditions are tried in order, so the first match wins. A fresh start (stage 1,
			// episode 1, chapter 1, no completed episode quests) gives FirstCutscene, and the same
			// story state at any other stage gives SecondCutscene. Stage 12 gives
			// QuestMenuFocusReady until that step is recorded as cleared.
			if (TutorialOptions.IsTutorialOn == false)
			{
				CurrentKind = Kind.None;
			}
            else if (currentStage == 1 && storyQuest.CurrentEpisodeNumber == 1 && storyQuest.CurrentChapterNumber == 1
                && storyQuest.CompletedEpisodeQuests.Count == 0)
            {
                CurrentKind = Kind.FirstCutscene;
            }
            else if (storyQuest.CurrentEpisodeNumber == 1 && storyQuest.CurrentChapterNumber == 1
                && storyQuest.CompletedEpisodeQuests.Count == 0)
            {
                CurrentKind = Kind.SecondCutscene;
            }
            else if (currentStage == 12 && Tutorial.IsTutorialCleared(Kind.QuestMenuFocusReady.ToString()) == false)
            {
                CurrentKind = Kind.QuestMenuFocusReady;
            }
            else
            {
                CurrentKind = Kind.None;
            }
        }

        private Kind NextTutorial()
        {
            if (TutorialOptions.IsTutorialOn == false)
				return Kind.None;

            // Only the listed links exist. Any other step, including FirstCutsceneEnd and the
            // confirm steps, ends the chain with None.
            switch (CurrentKind)
            {
                case Kind.FirstCutscene:                        return Kind.FirstCutsceneEnd;
                // Example: with Star at 0 the chain ends after SecondCutscene; with 1 or more it
                // continues to FirstQuestReady.
                case Kind.SecondCutscene:                       return (SyncResources.Star > 0) ? Kind.FirstQuestReady : Kind.None;
                case Kind.FirstQuestReady:                      return Kind.FirstQuestStart;
                case Kind.FirstQuestStart:                      return Kind.FirstQuestSelect;
                case Kind.FirstQuestSelect:                     return Kind.SelectClothes;
                case Kind.SelectClothes:                        return Kind.SelectClothesConfirm;
                case Kind.WardrobeMenuFocusReady:               return Kind.WardrobeMenuFocusStart;
                case Kind.WardrobeMenuFocusStart:               return Kind.SelectWardrobe;
                case Kind.SelectWardrobe:                       return Kind.SelectWardrobeConfirm;
                case Kind.QuestMenuFocusReady:                  return Kind.QuestMenuFocusStart;

                case Kind.StagePlayButtonReady:                 return Kind.StagePlayButtonStart;
                default:                                        return Kind.None;
            }
        }

        private void DispatchTutorial()
        {
            // With the tutorial off no Begin is sent, and the menus are simply shown with
            // ChangeEnable set.
            if (TutorialOptions.IsTutorialOn == false)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();
                return;
            }

            var msg = new Begin { Kind = CurrentKind };
            msg.Dispatch();

            // Checks the message's own Kind field after it has been dispatched.
            if (msg.Kind == Kind.None)
            {
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();
            }
        }

        private void PlayTutorial(Kind kind)
        {
            if (TutorialOptions.IsTutorialOn == false)
				return;

            ///-----------------------------------------------------------------------------
            /// useless context to reveal user
            ///  - Can not touch about anything
            ///

            if (kind == Kind.FirstCutscene || kind == Kind.SecondCutscene)
            {
                if (kind == Kind.SecondCutscene)
                {
                    // If this cutscene id is already in SeenCutscenes the step is skipped: menus
                    // stay disabled and Done is sent at once, moving on through NextTutorial.
                    var seenCutforShift = MT.Model.StoryStorage.SeenCutscenes.Find(delegate (string x) { return x == "tc_st01e01s01"; });

                    if (seenCutforShift != null)
                    {
                        new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
                        new Done().Dispatch();
                        return;
                    }
                }

                // Otherwise the town UI and player status are hidden instantly and the step waits,
                // because the cutscene handlers send Done or Play when the matching cutscene
                // finishes.
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None, IsInstant = true, ChangeEnable = true }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None, IsInstant = true }.Dispatch();

                return;
            }
            else if (kind == Kind.FirstCutsceneEnd)
            {
                // Starts the first stage directly and skips the prepare dialog; NextTutorial links
                // no step after this one.
                new AppStateModule.StartStageCall { PlayInfo = new StagePlayInfo { StageId = "Stage0001" }, SkipPrepareDialog = true }.Dispatch();
                return;
            }

            else if (kind == Kind.FirstQuestReady || kind == Kind.QuestMenuFocusReady)
            {
                // Shows menus and status but disables taps, then after 1 second Done advances to
                // the matching Start step.
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
                
                new Done().DelayedDispatch(1.0f);
                return;
            }

            ///-----------------------------------------------------------------------------
            /// useless context to reveal user
            ///  - Right mast be to preferred menu tap
            ///  - Other tap will be disable
            ///

            else if (kind == Kind.FirstQuestStart || kind == Kind.QuestMenuFocusStart)
            {
                // The callback runs after the overlay has faded in. For the first quest only the
                // StoryQuest menu stays usable, while the later quest focus re-enables every menu.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.StoryQuest, storyQuestCenter, MT.Model.I18N.GetText("tutorial_townEnterTodo")
                    , () =>
                    {
                        if (kind == Kind.FirstQuestStart)
                        {
                            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.StoryQuest }.Dispatch();
                            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.All }.Dispatch();
                        }
                        else if (kind == Kind.QuestMenuFocusStart)
                        {
                            new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.All }.Dispatch();
                        }
                    }));
                
                return;
            }
            else if (kind == Kind.WardrobeMenuFocusReady)
            {
                // Unlike the quest variant, this sets ForcedVisibleStatus to Default instead of
                // showing all menus, then advances after 1 second.
                new TownMenu.SetVisibleCall { Tag = ToString(), ForcedVisibleStatus = MenuType.Default }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
                new Done().DelayedDispatch(1.0f);
                return;
            }
            else if (kind == Kind.WardrobeMenuFocusStart)
            {
                // Uses a smaller focus radius of 0.4 and lifts the text box by 50 units; only the
                // Wardrobe menu stays enabled.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.Wardrobe, wardrobeCenter, MT.Model.I18N.GetText("tutorial_townEnterCollection3")
                    , () =>
                    {
                        new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.Wardrobe }.Dispatch();
                        new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.All }.Dispatch();
                    }, 0.4f, new Vector2(0, 50f))); 
                return;
            }

            ///-----------------------------------------------------------------------------
            /// context to reveal user
            ///  - Just Play Tutorial only
            ///

            else if (kind == Kind.SelectWardrobe)
            {
                // Only restores the menus after 0.5 seconds; no Done is sent here, so the step
                // waits for one from elsewhere.
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All, ForcedVisibleStatus = MenuType.None }.DelayedDispatch(0.5f);
                return;
            }
            else if (kind == Kind.StagePlayButtonReady)
            {
                new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None }.Dispatch();
                // A half-second pause before Done advances to StagePlayButtonStart.
                new Done().DelayedDispatch(0.5f);
                return;
            }
            else if (kind == Kind.StagePlayButtonStart)
            {
                // Uses a focus radius of 0.6 and keeps only PlayStage enabled; a town panel tap or
                // TutorialEndCall ends the step.
                playTutorialChore = Chore.Execute(FocusBottomMenuChore(MenuType.PlayStage, playStageCenter, MT.Model.I18N.GetText("tutorial_townEnterStage")
                   , () =>
                   {
                       new TownMenu.SetEnableCall { Tag = ToString(), EnableStatus = MenuType.None, ForcedEnableStatus = MenuType.PlayStage }.Dispatch();
                       new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.All }.Dispatch();
                   }, 0.6f));
                return;
            }
        }

        private void EndTutorial()
        {
            // Funnel events are sent through toyModule according to the step that is finishing.
            if (CurrentKind == Kind.FirstQuestSelect)
            {
                toyModule.SendFunnel("TodoList_01-01_Start");
            }
            if (CurrentKind == Kind.SelectClothesConfirm)
            {
                toyModule.SendFunnel("Tutorial_Select_Cloth");
            }
            if (CurrentKind == Kind.FirstQuestStart || CurrentKind == Kind.StagePlayButtonStart
                || CurrentKind == Kind.QuestMenuFocusStart || CurrentKind == Kind.WardrobeMenuFocusStart)
            {
                // Undoes what FocusBottomMenuChore and TutorialFocus set up: spawned objects and
                // the chore are released, the raycaster that TutorialFocus turned off is turned
                // back on, and the transition is stopped.
                Smart.Cleanup(ref tutorialObjects);
                Smart.Cleanup(ref playTutorialChore);

                transitionRaycaster.enabled = true;

                TransitionModule.Stop();

                if (CurrentKind == Kind.FirstQuestStart)
                {
                    toyModule.SendFunnel("Tutorial_Select_TodoList");
                    customDialogCanvasRt.SetActive(true);
                    customDialogCanvasBg.SetActive(true);
                }
            }
            if (CurrentKind == Kind.SelectWardrobe)
            {
                toyModule.SendFunnel("Tutorial_Collection_Complete");
            }
        }

        private bool IsEnableToPlay(Kind kind)
        {
            // Only StagePlayButtonReady is gated. It is refused while another step runs, once it
            // has been cleared, or past stage 10, and every other kind is always allowed.
            if (kind == Kind.StagePlayButtonReady)
            {
                if (Kind.None != CurrentKind || Tutorial.IsTutorialCleared(Kind.StagePlayButtonReady.ToString()) || PLAY_BUTTON_TUTORIAL_MAX_STAGE < currentStage)
                {
                    return false;
                }
            }

            return true;
        }

        private IEnumerator CutscenePlayed(string cutsceneId, bool success)
        {
            // The cutscene id decides the follow-up, and unknown ids do nothing. Each branch wraps
            // its action in ForceWaitBegin and ForceWaitEnd around half-second pauses.
            switch (cutsceneId)
            {
                case "tc_st01e01s00":
                // These two cutscenes finish the FirstCutscene or SecondCutscene step through
                // Done.
                case "tc_st01e01s01":
                    if (success)
                    {
                        new TownPopupSequenceModule.ForceWaitBegin().Dispatch();
                        yield return WaitFor.GameSeconds(0.5f);
                        new Done().Dispatch();
                        new TownPopupSequenceModule.ForceWaitEnd().Dispatch();
                    }
                    break;
                case "tc_st01e01s02":
                    if (success)
                    {
                        new TownPopupSequenceModule.ForceWaitBegin().Dispatch();
                        yield return WaitFor.GameSeconds(0.5f);
                        // No NextTutorial link leads to WardrobeMenuFocusReady, so the wardrobe
                        // chain starts here through Play.
                        new Play { Kind = Kind.WardrobeMenuFocusReady }.Dispatch();
                        new TownPopupSequenceModule.ForceWaitEnd().Dispatch();
                    }
                    break;
                case "tc_st01e01s03":
                case "tc_st01e01s04":
                case "tc_st01e01s05":
                case "tc_st01e01s06":
                case "tc_st01e01s07":
                case "tc_st01e01s08":
                case "tc_st01e01s09":
                case "tc_comicE01S02":
                case "tc_comicE01S03":
                    if (success)
                    {
                        new TownPopupSequenceModule.ForceWaitBegin().Dispatch();
                        yield return WaitFor.GameSeconds(0.5f);
                        // Later cutscenes advance no tutorial step; they reopen the town story
                        // dialog with no delay.
                        TownStoryDialogV2.ShowDialog(0f);
                        yield return WaitFor.GameSeconds(0.5f);
                        new TownPopupSequenceModule.ForceWaitEnd().Dispatch();
                    }
                    break;
            }
        }

        private IEnumerator TutorialFocus(Vector2 pos, float radius, Action funcOnEnd)
        {
            // Fades the overlay around pos, which lies in the -1..1 range, with the given radius
            // over 0.3 seconds, and the wait matches that duration.
            TransitionModule.TutorialFocus(TransitionDirection.Out, 0.3f, pos, 0.85f, radius, Vector2.one);
            yield return WaitFor.Seconds(0.3f);

            // Only after the fade are taps let through the transition canvas and the callback run;
            // EndTutorial restores the raycaster.
            transitionRaycaster.enabled = false;
            funcOnEnd();
        }

        private IEnumerator FocusBottomMenuChore(MenuType menuType, Transform tr, string text, Action funcOnEnd, float radiusFactor = 0.5f, Vector2 textAnchoredPosition = default)
        {
            var townMenu = Melvezo.GameSystem.FindModule<TownMenu>();

            // Waits frame by frame, with no timeout, until the target menu reports Show, and only
            // then reads the center Transform's position.
            while (townMenu.GetMenuState(menuType) != MenuEntity.State.Show)
            {
                yield return WaitFor.Update();
            }

            var center = tr.position;

            var tutorialArrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/TransitionCanvas", "Arrow");
            tutorialArrow.SetActive(true);
            // Places the arrow 0.45 world units above the menu center and rotates it -90 degrees
            // around z from identity.
            tutorialArrow.transform.position = new Vector3(center.x, center.y + 0.45f);
            tutorialArrow.transform.localRotation = Quaternion.identity;
            tutorialArrow.transform.Rotate(Vector3.forward, -90f);
            tutorialObjects.Add(tutorialArrow);

            var tutorialTextBox = PrefabPool.Spawn("UI/TutorialTextBox", "UIRoot/TransitionCanvas", "TutorialTextBox");
            var textBox = tutorialTextBox.GetComponent<TutorialTextBox>();
            textBox.SetText(text, 1f);
            textBox.SetRect(900f, 200f);
            textBox.SetTouchEnable(false);
            // Sorts one above the transition canvas.
            textBox.SetCharacterSortingOrder(transitionCanvas.sortingOrder + 1);
            tutorialTextBox.transform.RectTransform().anchoredPosition = textAnchoredPosition;
            tutorialTextBox.SetActive(true);
            textBox.SetCursorBlink(false);
            textBox.PlayTween();
            tutorialObjects.Add(tutorialTextBox);

            // Example: a menu center at viewport (0.5, 0.1) becomes focus position (0, -0.8),
            // since x*2-1 and y*2-1 map 0..1 to -1..1.
            var view = cameraUI.WorldToViewportPoint(center);
            // The radius is the Vector3 distance from (0.5, 0.5, 0) to the viewport point of a
            // world point radiusFactor units along x.
            var r = cameraUI.WorldToViewportPoint(Vector3.right * radiusFactor);
            // Replaces playTutorialChore with the focus chore, which Handler_PointerDown later
            // tests with IsDone.
            playTutorialChore = Chore.Execute(TutorialFocus, new Vector2((view.x * 2f) - 1f, (view.y * 2f) - 1f), Vector3.Distance(new Vector3(0.5f, 0.5f), r), funcOnEnd);
        }
    }
}
