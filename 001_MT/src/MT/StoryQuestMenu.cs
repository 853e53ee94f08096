/*
 * Town button for the story quest. It shows a new mark and an episode progress gauge with a
 * percentage, and slides along Y like the stage button. On click it sends selection and
 * tutorial-end messages, then opens the story dialog. The new mark stays on while the episode's
 * first quest is available. Other code can turn the mark on through SetNewMarkStatusCall or
 * refresh the gauge through UpdateCall.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class StoryQuestMenu : MenuEntity
    {
        [Injection] private StoryQuest storyQuest = default;
        
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest")]
        public override RectTransform RectTr { get; protected set; }
        /// <summary>
        /// The root object itself serves as the clickable button, so RectTr and Button share one
        /// path.
        /// </summary>
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/NewMark")]
        private GameObject newMark = default;
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_0")]
        private Image progressGaugeNormal = default;
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Gauge_1")]
        private Image progressGaugeFull = default;
        [SceneObject("UIRoot/TownMenuCanvas/StoryQuest/ProgressBar/Text")]
        private Text progressText = default;

        public override MenuType MenuType => MenuType.StoryQuest;
        
        protected override bool OnSetup()
        {
            // Setup only turns the mark on; otherwise it is left as the scene has it.
            if (storyQuest.HasEpisodeFirstQuest())
                newMark.SetActive(true);
            UpdateVisual();
            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/StoryQuest", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks while the menu is not visible end here, before any sound or message.
            if (IsVisible.Equals(false))
                yield break;
            
            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            new TownTutorial.TutorialEndCall().Dispatch();
            
            TownStoryDialogV2.ShowDialog();
        }
        
        public class SetNewMarkStatusCall : MessageBase
        {
            public bool IsActive;
        }
        [Handler]
        private void Handler(SetNewMarkStatusCall call)
        {
            // The OR with the quest check means this call cannot hide the mark while a first quest
            // exists; IsActive only matters when there is none.
            newMark.SetActive(storyQuest.HasEpisodeFirstQuest() || call.IsActive);
        }
        
        public class UpdateCall : MessageBase { }
        [Handler]
        private void Handler(UpdateCall call)
        {
            UpdateVisual();
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
        }

        protected override IEnumerator ShowAnimation()
        {
            // Same slide as the stage button: -140 to 20 over 0.3 seconds with a back-out ease, X
            // unchanged, then a snap to the target.
            var from = RectTr.anchoredPosition.OverrideY(-140f);
            var to = RectTr.anchoredPosition.OverrideY(20f);
            var tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20f);
            var to = RectTr.anchoredPosition.OverrideY(-140f);
            // Hiding takes 0.15 seconds with a linear ease.
            var tracker = TimeTracker.Create(0.15f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            
            RectTr.anchoredPosition = to;
        }

        private void UpdateVisual()
        {
            var storyQuestModule = GameSystem.FindModule<TownStoryDialogV2>();
            // Prefers the live progress from the story dialog module; when that lookup yields
            // null, falls back to the episode progress from the quest data.
            var progress = storyQuestModule?.ProgressStatus ?? storyQuest.GetEpisodeProgress();
            TextExForLocalize.SetText(progressText, $"{progress}%");
            // Exactly 100 swaps to the full gauge; any other value, e.g. 45, shows the normal
            // gauge at fillAmount 0.45 and hides the full one.
            if (progress.Equals(100))
            {
                progressGaugeFull.transform.SetActive(true);
                progressGaugeNormal.transform.SetActive(false);
                progressGaugeFull.fillAmount = 1;
            }
            else
            {
                progressGaugeNormal.transform.SetActive(true);
                progressGaugeFull.transform.SetActive(false);
                progressGaugeNormal.fillAmount = progress / 100f;
            }
        }
    }
}
