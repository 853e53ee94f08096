/*
 * Darkens the board around a tutorial focus and tells the stage UI what to hide. On a begin, it
 * cancels any running fade, dispatches its own FocusingBegin with hide flags taken from the
 * tutorial's highlight flags, and spawns a black mask on each active cell outside the focused set.
 * On an end, it fades the masks out over 0.3 seconds while dispatching FocusingUpdate alphas, then
 * despawns them and dispatches FocusingEnd.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 튜토리얼 포커스 동안 강조 칸 밖의 판과 스테이지 UI(패널, 아이템 버튼)를 가리고, 끝나면 서서히 걷어낸다.
    /// </summary>
    public class Focusing : ResettableEntity
    {
        const float FADE_OUT_TIME = 0.3f;
        const float MASK_ALPHA = 0.8f;

        public class FocusingBegin : MessageBase
        {
            public bool IsHideActionCount;
            public bool IsHideObjectiveGroup;
            public bool IsHideClearInfoPanel;
            public bool IsHideStageNumberPanel;
            public bool IsHideEraserButton;
            public bool IsHideScissorsButton;
            public bool IsHideHammerButton;
        }

        public class FocusingUpdate : MessageBase
        {
            public float Alpha;
        }

        public class FocusingEnd : MessageBase
        {
        }

        [Managed] Chore fadeOutChore;
        [Injection] Grid grid;
        List<SpriteRenderer> masks = new List<SpriteRenderer>();

        /// <summary>
        /// The message objects are reused for every dispatch instead of being allocated each time.
        /// </summary>
        FocusingBegin beginMsg = new FocusingBegin();
        FocusingUpdate updateMsg = new FocusingUpdate();
        FocusingEnd endMsg = new FocusingEnd();

        public bool IsFocusing { get; private set; }

        protected override bool OnSetup() => true;

        protected override void OnCleanup()
        {
            IsFocusing = false;
            PrefabPool.DespawnAll(masks);
        }

        [Handler]
        void Handler(StageTutorial.FocusingBegin msg)
        {
            // Cancelling the fade lets a new focus start cleanly even while the previous one is
            // still fading out.
            fadeOutChore?.Cancel();
            IsFocusing = true;
            beginMsg.IsHideActionCount = !msg.HighlightActionCount;
            beginMsg.IsHideObjectiveGroup = !msg.HighlightObjectiveGroup;
            // The clear info and stage number panels are hidden in every focus, whatever the
            // tutorial's flags.
            beginMsg.IsHideClearInfoPanel = true;
            beginMsg.IsHideStageNumberPanel = true;
            beginMsg.IsHideEraserButton = !msg.HighlightEraserButton;
            beginMsg.IsHideScissorsButton = !msg.HighlightScissorsButton;
            beginMsg.IsHideHammerButton = !msg.HighlightHammerButton;
            beginMsg.Dispatch();

            // Old masks are despawned before new ones are spawned, so cells from a previous focus
            // do not stay dark.
            PrefabPool.DespawnAll(masks);
            foreach (var cell in grid.ActiveCells)
            {
                if (msg.Cells.Contains(cell))
                    continue;
                var mask = PrefabPool.Spawn("Stage/BoardFill", "2DRoot/Board", null, Coordinates.CellToWorld(cell)).GetComponent<SpriteRenderer>();
                mask.SetActive(true);
                mask.SetSortingOrder(StageSortingOrder.Focusing);
                masks.Add(mask);
            }
            SetMaskAlpha(MASK_ALPHA);
        }

        [Handler]
        void Handler(StageTutorial.FocusingEnd msg)
        {
            // An end with no active focus is ignored, so no fade and no FocusingEnd message
            // follow.
            if (IsFocusing)
            {
                fadeOutChore = Chore.Execute(FadeOut());
            }
        }

        IEnumerator FadeOut()
        {
            var tracker = TimeTracker.Create(FADE_OUT_TIME);
            while (!tracker.IsIntervalOver)
            {
                // Alpha falls linearly from 0.8 toward 0; for example, halfway through the 0.3
                // second fade it is 0.4.
                updateMsg.Alpha = MASK_ALPHA * (1f - tracker.IntervalRate01);
                updateMsg.Dispatch();
                SetMaskAlpha(updateMsg.Alpha);
                yield return WaitFor.Update();
            }
            IsFocusing = false;
            PrefabPool.DespawnAll(masks);
            endMsg.Dispatch();
        }

        void SetMaskAlpha(float alpha)
        {
            foreach (var mask in masks)
                mask.color = Color.black.OverrideAlpha(alpha);
        }
    }
}
