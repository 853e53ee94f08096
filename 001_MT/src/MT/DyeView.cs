/*
 * Pooled cover-dye sprite on the stage grid. Position converts between cell and world coordinates
 * and keeps the existing depth. Spread moves the child sprite from the neighbouring cell in the
 * given direction to the cell centre over 0.2 seconds, growing it from zero to full scale.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class DyeView : ResettableEntity
    {
        [PrefabPool("Stage/CoverDye", "2DRoot/Dye")]
        private Transform tr;

        [PrefabPool("Stage/CoverDye", null, null, ChildPath = "Sprite")]
        private Transform spriteTr;

        [PrefabPool("Stage/CoverDye", null, null, ChildPath = "Sprite")]
        private SpriteRenderer spriteRenderer;

        [Managed]
        private Chore spreadChore;

        public Vector2 Position
        {
            get { return Coordinates.WorldToCellPos(PositionRaw); }
            // Keeps the current z so only the grid position changes.
            set { PositionRaw = Coordinates.CellToWorld(value, PositionRaw.z); }
        }

        public Vector3 PositionRaw
        {
            get { return tr.localPosition; }
            set { tr.localPosition = value; }
        }

        public Color Color
        {
            get { return spriteRenderer.color; }
            set { spriteRenderer.color = value; }
        }

        protected override bool OnSetup()
        {
            spriteRenderer.SetSortingOrder(StageSortingOrder.Dye);
            tr.SetActive(true);
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// 지정한 방향에서 스프라이트가 점한다.
        /// </summary>
        public void Spread(PointI fromDir)
        {
            // Stops a running spread first, so only one animation drives the sprite.
            Smart.Cleanup(ref spreadChore);
            spreadChore = Chore.Execute(SpreadChore, fromDir);
        }

        private System.Collections.IEnumerator SpreadChore(PointI fromDir)
        {
            // The direction becomes a local offset, since the child sprite is positioned relative
            // to the dye's root.
            Vector3 from = Coordinates.CellToWorld(fromDir);
            var tracker = TimeTracker.Create(0.2f);
            while (!tracker.IsIntervalOver)
            {
                var rate = tracker.IntervalRate01;
                var rateT = Easing.Linear(rate);
                spriteTr.localPosition = Vector3.LerpUnclamped(from, Vector3.zero, rateT);
                spriteTr.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, rateT);
                yield return WaitFor.Update();
            }
            // Snaps to the exact end values, since the last frame can finish before the rate
            // reaches 1.
            spriteTr.localPosition = Vector3.zero;
            spriteTr.localScale = Vector3.one;
        }
    }
}
