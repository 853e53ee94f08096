/*
 * Holds the outcome of testing one cell: whether it matched, the run length in each orthogonal
 * direction (origin excluded), the 2x2 corner flags, the bomb it yields and whether a player
 * action caused it. Compare ranks two results for Match and MatchTester, and GetTiles expands a
 * result into the cells it covers.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public struct MatchTestResult
    {
        public PointI Origin;
        public bool Success;
        public bool IsBombTile;
        public bool MatchHorizontal;
        public bool MatchVertical;

        /// <summary>
        /// From right to left
        /// </summary>
        public int MatchLeft;
        /// <summary>
        /// From left to right
        /// </summary>
        public int MatchRight;
        /// <summary>
        /// From bottom to top
        /// </summary>
        public int MatchTop;
        /// <summary>
        /// From top to bottom
        /// </summary>
        public int MatchBottom;
        /// <summary>
        /// Each corner flag marks a 2x2 block of matching tiles at that corner; GetTiles adds those
        /// cells only when BombType is Homing.
        /// </summary>
        public bool MatchLT;
        public bool MatchRT;
        public bool MatchLB;
        public bool MatchRB;

        public BombType BombType;
        
        public bool IsByPlayerAction;

        public static MatchTestResult Fail => new MatchTestResult { Success = false };

        /// <summary>
        /// A positive result means y is better and a negative one means x is better. Success is
        /// checked first, then x having a bomb while y has none, then BombTypeEx.Compare, then
        /// total run length. Example: when BombTypeEx.Compare returns 0, x with L1 R1 (count 2)
        /// against y with L2 R2 (count 4) returns 1.
        /// </summary>
        public static int Compare(MatchTestResult x, MatchTestResult y)
        {
            if (!y.Success)
                return x.Success ? -1 : 0;
            if (!x.Success)
                return 1;

            if(x.BombType != BombType.None && y.BombType == BombType.None)
                return -1;
            int bombCompare = BombTypeEx.Compare(x.BombType, y.BombType);
            if(bombCompare > 0)
                return 1;
            if(bombCompare < 0)
                return -1;

            // Only axes that formed a line are counted, so a one-cell arm on an axis that did not
            // match adds nothing.
            int xCount = 0;
            int yCount = 0;

            if (x.MatchHorizontal)
                xCount += x.MatchLeft + x.MatchRight;
            if (x.MatchVertical)
                xCount += x.MatchTop + x.MatchBottom;

            if (y.MatchHorizontal)
                yCount += y.MatchLeft + y.MatchRight;
            if (y.MatchVertical)
                yCount += y.MatchTop + y.MatchBottom;

            if (xCount == yCount) return 0;
            return yCount > xCount ? 1 : -1;
        }

        public int Compare(MatchTestResult other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Clears the list first; a failed result leaves it empty and a bomb tile yields Origin
        /// alone. Example: Origin (5,5) with MatchHorizontal, MatchLeft 1 and MatchRight 1 yields
        /// (5,5) plus one cell each way along PointI.Left and PointI.Right.
        /// </summary>
        public void GetTiles(List<PointI> cells)
        {
            cells.Clear();

            if (!Success)
                return;

            cells.Add(Origin);
            if (IsBombTile)
                return;

            if (MatchHorizontal)
            {
                FillTilesRange(cells, PointI.Left, MatchLeft);
                FillTilesRange(cells, PointI.Right, MatchRight);
            }
            if (MatchVertical)
            {
                FillTilesRange(cells, PointI.Top, MatchTop);
                FillTilesRange(cells, PointI.Bottom, MatchBottom);
            }
            if (BombType == BombType.Homing)
            {
                if (MatchLT)
                    FillTilesDiagonal(cells, new PointI(-1, -1));
                if (MatchRT)
                    FillTilesDiagonal(cells, new PointI(1, -1));
                if (MatchLB)
                    FillTilesDiagonal(cells, new PointI(-1, 1));
                if (MatchRB)
                    FillTilesDiagonal(cells, new PointI(1, 1));
            }
        }

        void FillTilesRange(List<PointI> cells, PointI dir, int distance)
        {
            for (int i = 0; i < distance; ++i)
                cells.AddIfNotExist(Origin + dir * (i + 1));
        }

        /// <summary>
        /// Adds the corner cell and the two orthogonal cells that close the 2x2 block with Origin.
        /// </summary>
        void FillTilesDiagonal(List<PointI> cells, PointI dir)
        {
            cells.AddIfNotExist(Origin + dir);
            cells.AddIfNotExist(Origin + new PointI(dir.x, 0));
            cells.AddIfNotExist(Origin + new PointI(0, dir.y));
        }
    }
}
