/*
 * Finds matches by scanning from a cell in the four directions for tiles that match the origin
 * tile, have settled, and are held by nothing except a waiting Match. The single-cell MatchTest
 * builds a MatchTestResult and picks its bomb type. The list and rect overloads sweep many cells
 * into results that do not overlap. GetBestResult searches the tiles connected to a result for a
 * stronger origin; listTemp and checkTemp are scratch lists shared by these methods.
 */
using Melvezo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class MatchTester : ResettableEntity
    {
        [Injection]
        Grid grid;

        [Injection]
        StageData stageData;

        [Injection]
        Gravity gravity;

        List<PointI> listTemp = new List<PointI>();
        List<PointI> checkTemp = new List<PointI>();

        public MatchTester()
        { }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
        }

        /// <summary>
        /// Bounds are inclusive on all sides; an empty rect returns null rather than an empty list,
        /// and only active cells holding a ColorTile are tested.
        /// </summary>
        public List<MatchTestResult> MatchTest(RectI rect)
        {
            if (rect.Empty)
                return null;

            var cells = new List<PointI>();
            for (int x = rect.left; x <= rect.right; ++x)
            {
                for (int y = rect.top; y <= rect.bottom; ++y)
                {
                    var cell = new PointI(x, y);
                    if (grid.IsActive(cell) && grid.GetTile<ColorTile>(cell, false) != null)
                        cells.Add(cell);
                }
            }
            return MatchTest(cells);
        }

        /// <summary>
        /// Consumes testCells: each tested cell and every cell of an accepted result are removed
        /// from it. Accepted cells are locked by this tester, a locker that is not a Match, so
        /// CheckMatch rejects them for later results; all these locks are released before
        /// returning.
        /// </summary>
        public List<MatchTestResult> MatchTest(List<PointI> testCells)
        {
            var lockedCells = new List<PointI>();
            var result = new List<MatchTestResult>();
            while (testCells.Count > 0)
            {
                var checkCell = testCells[0];
                testCells.Remove(checkCell);

                var testResult = MatchTest(checkCell);
                if (!testResult.Success)
                    continue;

                testResult = GetBestResult(testResult, true, null);

                testResult.GetTiles(listTemp);
                grid.Lock(listTemp, this, true);
                lockedCells.AddRange(listTemp);
                foreach (var cell in listTemp)
                    testCells.Remove(cell);

                result.Add(testResult);
            }
            grid.Unlock(lockedCells, this, true);
            return result;
        }

        /// <summary>
        /// A null tile returns default, which has Success false.
        /// </summary>
        public MatchTestResult MatchTest(Tile tile)
        {
            if (tile == null)
                return default(MatchTestResult);

            return MatchTest(tile.Cell, false);
        }

        public MatchTestResult MatchTest(PointI cell, bool allowNotActive = false)
        {
            return MatchTest(cell, allowNotActive, null);
        }

        public MatchTestResult MatchTest(PointI cell, EntityBase ignoreEntity)
        {
            return MatchTest(cell, false, ignoreEntity);
        }

        public MatchTestResult MatchTest(PointI cell, bool allowNotActive, EntityBase ignore)
        {
            var result = new MatchTestResult { Origin = cell };

            // A locked origin fails at once unless ignore holds the lock; the returned value keeps
            // Origin and has Success false.
            if (grid.IsLocked(cell, ignore))
                return result;

            var tile = grid.GetTile(cell, allowNotActive);
            if (tile == null)
                return result;

            var bomb = tile as BombTile;
            // A bomb tile counts as a match by itself, with no run lengths.
            if (bomb != null)
            {
                result.Success = true;
                result.IsBombTile = true;
                result.BombType = bomb.BombType;
                return result;
            }

            result.MatchLeft = CheckMatchDistance(tile, cell, PointI.Left, allowNotActive, ignore);
            result.MatchRight = CheckMatchDistance(tile, cell, PointI.Right, allowNotActive, ignore);
            // The +1 counts the origin, so a line needs three tiles: MatchLeft 1 with MatchRight 1
            // gives 3 > 2.
            result.MatchHorizontal = result.MatchLeft + result.MatchRight + 1 > 2;

            result.MatchTop = CheckMatchDistance(tile, cell, PointI.Top, allowNotActive, ignore);
            result.MatchBottom = CheckMatchDistance(tile, cell, PointI.Bottom, allowNotActive, ignore);
            result.MatchVertical = result.MatchTop + result.MatchBottom + 1 > 2;

            // A corner flag needs both adjacent orthogonal neighbors to match plus the corner cell
            // itself, that is, a 2x2 square containing the origin.
            result.MatchLT = result.MatchLeft > 0 && result.MatchTop > 0 && CheckMatch(cell + new PointI(-1, -1), tile, allowNotActive, ignore);
            result.MatchRT = result.MatchRight > 0 && result.MatchTop > 0 && CheckMatch(cell + new PointI(1, -1), tile, allowNotActive, ignore);
            result.MatchLB = result.MatchLeft > 0 && result.MatchBottom > 0 && CheckMatch(cell + new PointI(-1, 1), tile, allowNotActive, ignore);
            result.MatchRB = result.MatchRight > 0 && result.MatchBottom > 0 && CheckMatch(cell + new PointI(1, 1), tile, allowNotActive, ignore);

            result.Success = result.MatchHorizontal || result.MatchVertical || result.MatchLT || result.MatchRT || result.MatchLB || result.MatchRB;

            // 폭탄 생성
            if (result.Success)
                result.BombType = GetBombType(result);

            return result;
        }

        /// <summary>
        /// Checked in order: a line of five or more gives Cube, both axes matched gives Round, and
        /// a four-long line gives Vertical when horizontal or Horizontal when vertical. After that,
        /// any corner flag gives Homing, otherwise None. Example: MatchLeft 2 with MatchRight 1
        /// gives hCount 4, so a horizontal four returns BombType.Vertical.
        /// </summary>
        public BombType GetBombType(MatchTestResult result)
        {
            int hCount = result.MatchLeft + result.MatchRight + 1;
            int vCount = result.MatchTop + result.MatchBottom + 1;

            int maxCount = Mathf.Max(hCount, vCount);
            if (maxCount > 4)
                return BombType.Cube;
            else if (result.MatchHorizontal && result.MatchVertical)
                return BombType.Round;
            else if (maxCount == 4)
            {
                if (result.MatchHorizontal)
                    return BombType.Vertical;
                else if (result.MatchVertical)
                    return BombType.Horizontal;
            }

            if (result.MatchLT || result.MatchRT || result.MatchLB || result.MatchRB)
            {
                return BombType.Homing;
            }
            return BombType.None;
        }

        /// <summary>
        /// Counts consecutive matching cells stepping by dir from origin and stops at the first
        /// failure; the origin itself is not counted.
        /// </summary>
        int CheckMatchDistance(Tile tile, PointI origin, PointI dir, bool allowNotActive, EntityBase ignore)
        {
            int distance = 0;
            while (CheckMatch(origin + dir * (distance + 1), tile, allowNotActive, ignore))
                ++distance;
            return distance;
        }

        bool CheckMatch(PointI cell, Tile tile, bool allowNotActive, EntityBase ignore)
        {
            // Blocked cells never match. Inactive cells fail unless allowNotActive is set, in
            // which case muffler cells fail instead.
            if (stageData.IsBlocked(cell) || !allowNotActive && !grid.IsActive(cell) ||  allowNotActive && stageData.IsMufflerCell(cell))
                return false;

            var lockedEntities = grid.GetLockedEntities(cell);
            // Locks held by ignore are skipped; any other locker must be a Match in Wait, so cells
            // of a waiting match can still extend a new one.
            foreach (var entity in lockedEntities)
            {
                if (entity == ignore)
                    continue;

                var match = entity as Match;
                if (match == null)
                    return false;

                // 매치가 끝나기를 기다리는중인 타일은 통과시킨다
                if (!match.IsWaiting)
                    return false;
            }

            var otherTile = grid.GetTile(cell, allowNotActive);
            if (otherTile == null)
                return false;
            if (!otherTile.IsKindOfIdleState())
                return false;
            // A droppable tile that gravity would still move, meaning its next cell differs from
            // its own, does not count yet.
            if(otherTile.IsDroppable() && gravity.GetNextCell(cell) != cell)
                return false;
            return otherTile.IsMatchable(tile);
        }

        /// <summary>
        /// Flood-fills from the result's cells through 4-neighbors that match the origin tile;
        /// checkTemp grows while the index loop runs, so newly added cells are visited too. Each
        /// connected cell is then re-tested as an origin and the best by Compare wins.
        /// withoutOrigin skips re-testing the original cell, and a failed input or a missing origin
        /// tile returns the input unchanged.
        /// </summary>
        public MatchTestResult GetBestResult(MatchTestResult result, bool withoutOrigin, EntityBase ignore)
        {
            if (!result.Success)
                return result;

            result.GetTiles(checkTemp);

            var tile = grid.GetTile(result.Origin, false);
            if (tile == null)
                return result;

            listTemp.Clear();
            for(int index = 0; index < checkTemp.Count; ++index)
            {
                var tileCell = checkTemp[index];
                if(CheckMatch(tileCell, tile, false, ignore))
                {
                    listTemp.AddIfNotExist(tileCell);
                    checkTemp.AddIfNotExist(tileCell.NextTop);
                    checkTemp.AddIfNotExist(tileCell.NextBottom);
                    checkTemp.AddIfNotExist(tileCell.NextLeft);
                    checkTemp.AddIfNotExist(tileCell.NextRight);
                }
            }

            if (withoutOrigin)
                listTemp.Remove(result.Origin);

            var bestResult = result;
            foreach (var testNext in listTemp)
            {
                var nextTestResult = MatchTest(testNext, ignore);
                if (nextTestResult.Success && bestResult.Compare(nextTestResult) > 0)
                {
                    bestResult = nextTestResult;
                }
            }
            return bestResult;
        }
    }
}
