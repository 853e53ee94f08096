/*
 * Base for classes that remove existing matches, with helpers for narrowing a list of candidate
 * tile colors. RemoveAll clears failList and lets the subclass's OnRemove record the cells it
 * could not handle. It then keeps only the recorded cells that MatchTester still reports as
 * matching and logs a warning for each.
 */
using UnityEngine;
using Melvezo;
using System.Collections.Generic;

namespace MT
{
    public abstract class MatchRemover : ResettableEntity
    {
        [Injection]
        protected StageData StageData;

        [Injection]
        protected Grid Grid;

        [Injection]
        protected MatchTester Tester;

        List<TileColor> colorsTemp = new List<TileColor>();

        protected List<PointI> failList = new List<PointI>();

        protected MatchRemover()
        { }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        public void RemoveAll()
        {
            failList.Clear();
            OnRemove();
            // Drops every recorded cell that no longer matches, so only cells still matching
            // produce a warning.
            failList.RemoveAll(cell => !IsMatchable(cell));
            foreach (var failedCell in failList)
            {
                Debug.LogWarning("Match remove failed... " + failedCell);
            }
        }

        protected abstract void OnRemove();

        /// <summary>
        /// 주변 타일은 실행하지 않음! 미리 제거를 해서 주변 타일이 변경되지 않도록!
        /// </summary>
        protected void RemoveNearColor(PointI cell, List<TileColor> colors)
        {
            RemoveCellColor(cell, colors);
            RemoveCellColor(cell.NextTop, colors);
            RemoveCellColor(cell.NextRight, colors);
            RemoveCellColor(cell.NextBottom, colors);
            RemoveCellColor(cell.NextLeft, colors);
        }

        protected void RemoveCellColor(PointI cell, List<TileColor> colors)
        {
            var nowTile = Grid.GetTile<ColorTile>(cell, false);
            if (nowTile == null)
                return;

            // List.Remove takes out only the first occurrence, so a color listed twice in the
            // candidate list survives one removal.
            colors.Remove(nowTile.TileColor);
        }

        /// <summary>
        /// Returns a shared scratch list refilled from StageData.UsableColors on every call, so a
        /// second call discards whatever the caller removed after the first.
        /// </summary>
        protected List<TileColor> GetUsableColorsTemp()
        {
            colorsTemp.Clear();
            colorsTemp.AddRange(StageData.UsableColors);
            return colorsTemp;
        }

        protected bool IsMatchable(PointI cell)
        {
            var tileMatch = Tester.MatchTest(cell);
            return tileMatch.Success;
        }
    }
}
