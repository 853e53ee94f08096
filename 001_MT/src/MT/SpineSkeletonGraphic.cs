/*
 * UI variant of SpineSkeleton. It takes its sorting order from the Canvas that SpineModule adds to
 * the GameObject rather than from a Renderer, and can tint the whole skeleton at once.
 */
using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// UI에 그려지는 스파인 스켈레톤(SkeletonGraphic)을 감쌉니다.
    /// </summary>
    public class SpineSkeletonGraphic : SpineSkeleton
    {
        private readonly Canvas canvas;

        public SpineSkeletonGraphic(Transform tr, Skeleton skeleton, Spine.AnimationState state) : base(tr, skeleton, state)
        {
            canvas = tr.GetComponent<Canvas>();
        }

        public override int SortingOrder
        {
            get { return canvas != null ? canvas.sortingOrder : 0; }
            set
            {
                if (canvas != null)
                    canvas.sortingOrder = value;
            }
        }

        /// <summary>
        /// 스켈레톤 전체의 색을 바꿉니다.
        /// </summary>
        public void SetColor(Color color)
        {
            // Writes the skeleton-level color rather than any slot color. Spine multiplies the
            // two, so per-slot colors set through SetColor or SetColors are kept.
            Skeleton.R = color.r;
            Skeleton.G = color.g;
            Skeleton.B = color.b;
            Skeleton.A = color.a;
        }
    }
}
