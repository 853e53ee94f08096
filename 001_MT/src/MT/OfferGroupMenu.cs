/*
 * Groups several offer menus into one expandable side panel and registers each as a slot before
 * base setup runs. The panel itself only slides along x between its shown position, ShowX, and a
 * hidden position off to the right at 140.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class OfferGroupMenu : ExpandableMenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton/Expanded")]
        public override Transform ExpandedImage { get; protected set; }

        [SceneObject("UIRoot/TownMenuCanvas/OfferGroup/ButtonParent/ExpandButton/Folded")]
        public override Transform FoldedImage { get; protected set; }

        /// <summary>
        /// The shown x is a property rather than a literal, so Show, ShowAnimation and
        /// HideAnimation all use the same value.
        /// </summary>
        protected override float ShowX => -60f;

        public override MenuType MenuType => MenuType.OfferGroup;
        
        protected override bool OnSetup()
        {
            // Slots are added before base.OnSetup, so the base setup already has the full slot
            // list when it runs.
            AddSlotEntities(new SpecialOfferMenu());
            AddSlotEntities(new PiggyBankMenu());
            AddSlotEntities(new HappyEasterOfferMenu());
            AddSlotEntities(new MothersDayOfferMenu());

            return base.OnSetup();
        }
        
        protected override void Show()
        {
            // The panel goes straight to ShowX with no animation.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(ShowX);
        }

        protected override void Hide()
        {
            // The hidden x of 140 matches the value used by both animations.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140);
        }

        /// <summary>
        /// Slides in from x 140 to ShowX over 0.3 s with a back-out overshoot, then snaps to the
        /// exact target.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(140f);
            var to = RectTr.anchoredPosition.OverrideX(ShowX);

            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Slides out linearly over 0.15 s, then snaps to x 140.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(ShowX);
            var to = RectTr.anchoredPosition.OverrideX(140f);

            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
    }
}
