/*
 * Tracks coffee tiles on the grid and spreads one new coffee at the end of each turn in which no
 * coffee was removed. On tile deployment it collects the existing CoffeeTile entities into a
 * cell-keyed map and activates if the stage has coffee cells. Activation creates a CoffeeDrawer
 * for the overlay. At turn end it gathers idle color or bomb tiles next to active coffee, drops
 * cells that a match test at the turn's trigger points would claim, and turns a random remaining
 * candidate into coffee. Destroyed or exiled coffee is removed and counted, and every change
 * dispatches CoffeeCountUpdate for the drawer.
 */
using System;
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    public class CoffeeChecker : ResettableEntity
    {
        public class CoffeeCountUpdate : MessageBase
        {
        }

        [Injection] StageData stageData;
        [Injection] Grid grid;
        [Injection] MatchTester tester;

        /// <summary>
        /// Created on activation and cleaned up in OnCleanup.
        /// </summary>
        CoffeeDrawer coffeeDrawer;
        /// <summary>
        /// Coffee tiles keyed by cell. Count, IsCoffee and the drawer all read this map.
        /// </summary>
        Dictionary<PointI, CoffeeTile> coffee = new Dictionary<PointI, CoffeeTile>();

        /// <summary>
        /// Collects neighbour cells without duplicates before they are copied into pointList.
        /// </summary>
        HashSet<PointI> pointCandidates = new HashSet<PointI>();
        /// <summary>
        /// Reused list that GetRandomCoffeePosition returns. Its contents are replaced on the next
        /// call.
        /// </summary>
        List<PointI> pointList = new List<PointI>();

        /// <summary>
        /// Number of coffee removed since the last turn end. A nonzero value blocks the next spread
        /// and is then reset to zero.
        /// </summary>
        int destroyedCount;

        /// <summary>
        /// Scratch set that GetHitCellsCount uses to count each coffee cell once.
        /// </summary>
        HashSet<PointI> tempCells = new HashSet<PointI>();

        /// <summary>
        /// A single message instance is reused for every dispatch.
        /// </summary>
        CoffeeCountUpdate coffeeCountUpdate = new CoffeeCountUpdate();

        public int Count { get { return coffee.Count; } }
        public bool IsActive { get; protected set; }

        protected override bool OnSetup()
        {
            return true;
        }

        protected override void OnCleanup()
        {
            if(coffeeDrawer != null)
            {
                coffeeDrawer.Cleanup();
            }

            coffee.Clear();
            pointList.Clear();
            tempCells.Clear();

            IsActive = false;
        }

        [Handler]
        void Handler(Stage.TileDeployed msg)
        {
            if(stageData.ExistCell(CellType.Coffee) == true)
            {
                foreach(var ct in EntitySystem.Enumerable<CoffeeTile>())
                {
                    // Dictionary.Add throws on a duplicate key, so each CoffeeTile must sit on a
                    // distinct cell.
                    coffee.Add(ct.Cell, ct);
                }

                // Activate(false) sets destroyedCount to 0, so the very first turn end can already
                // spread coffee.
                Activate(false);
            }
            else
            {
                IsActive = false;
            }
        }

        [Handler]
        void Handler(TurnCounter.TurnEnd msg)
        {
            if(IsActive == false)
            {
                return;
            }

            TurnEnd(msg.TriggerPointList);
        }

        [Handler]
        void Handler(Tile.Destroyed msg)
        {
            if(IsActive == false)
            {
                return;
            }

            if(msg.Tile is CoffeeTile)
            {
                RemoveCoffeeFromContainer(msg.Cell);
            }
        }

        [Handler]
        void Handler(Tile.Exiled msg)
        {
            if(IsActive == false)
            {
                return;
            }

            if(msg.Tile is CoffeeTile)
            {
                RemoveCoffeeFromContainer(msg.Cell);
            }
        }

        public bool IsCoffee(PointI p)
        {
            return coffee.ContainsKey(p);
        }

        public void AddCoffee(PointI cell)
        {
            // Activate(true) has effect only on the first activation. It sets destroyedCount to 1,
            // so the next turn end clears the counter instead of spreading again.
            Activate(true);
            Add(cell);
        }

        /// <summary>
        /// Counts the distinct coffee cells a destruction would hit. For Bomb it checks the coffee
        /// cells among targetCells; otherwise it checks coffee cells orthogonally next to any work
        /// cell. For example, two work cells that share one coffee neighbour count it once.
        /// </summary>
        public int GetHitCellsCount(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            tempCells.Clear();

            if(dType == DestroyType.Bomb)
            {
                for(int i = 0; i < targetCells.Count; i++)
                {
                    var t = targetCells[i];

                    if(coffee.ContainsKey(t) == true
                        && tempCells.Contains(t) == false)
                    {
                        tempCells.Add(t);
                    }
                }
            }
            else
            {
                for(int i = 0; i < workCells.Count; i++)
                {
                    var t = workCells[i];

                    if(tempCells.Contains(t + PointI.Top) == false
                        && coffee.ContainsKey(t + PointI.Top) == true)
                    {
                        tempCells.Add(t + PointI.Top);
                    }

                    if(tempCells.Contains(t + PointI.Left) == false
                        && coffee.ContainsKey(t + PointI.Left) == true)
                    {
                        tempCells.Add(t + PointI.Left);
                    }

                    if(tempCells.Contains(t + PointI.Right) == false
                        && coffee.ContainsKey(t + PointI.Right) == true)
                    {
                        tempCells.Add(t + PointI.Right);
                    }

                    if(tempCells.Contains(t + PointI.Bottom) == false
                        && coffee.ContainsKey(t + PointI.Bottom) == true)
                    {
                        tempCells.Add(t + PointI.Bottom);
                    }
                }
            }

            return tempCells.Count;
        }

        private void Activate(bool skipTurnEnd = false)
        {
            // Repeated calls are ignored, so destroyedCount and the drawer are set only on the
            // first activation.
            if(IsActive == true) return;

            IsActive = true;

            destroyedCount = skipTurnEnd ? 1 : 0;

            coffeeDrawer = new CoffeeDrawer();
            coffeeDrawer.Setup();
        }

        private void Add(PointI cell)
        {
            if(coffee.ContainsKey(cell) == true)
            {
                return;
            }

            // The cell stays locked while the old tile is exiled and the coffee is deployed, and
            // is unlocked after.
            grid.Lock(cell, this);

            var ct = grid.GetTile(cell);
            if(ct != null)
            {
                ct.Exile(this, Tile.DestroyAnimation.None);
            }

            var cTile = EntityPool<CoffeeTile>.Spawn();
            coffee.Add(cell, cTile);

            SoundModule.PlaySound("CoffeeAppear");

            FXPlayer.PlayOneShot("FX/Prefab/Fx_coffee_spread_01",
                Coordinates.CellToWorld(cell, baseZ: 0f), 1f, "2DRoot");

            // The new coffee is already in the map before it is deployed, so IsCoffee reports it
            // from this point on.
            cTile.Deploy(cell);

            grid.Unlock(cell, this);

            coffeeCountUpdate.Dispatch();
        }

        private void TurnEnd(List<PointI> actionPoints)
        {
            // Spreading happens only if no coffee was removed since the previous turn end. For
            // example, removing two coffee this turn makes destroyedCount 2, so this turn end just
            // resets it and the next turn can spread.
            if(destroyedCount == 0)
            {
                // 제외될 위치에 스폰할 수 있는 후보 위치를 찾는다
                var positions = GetRandomCoffeePosition(actionPoints);

                if(0 < positions.Count)
                {
                    // The integer Random.Range excludes its upper bound, so the index is always
                    // inside the list.
                    int index = UnityEngine.Random.Range(0, positions.Count);
                    var p = positions[index];

                    // 정해진 위치에 커피를 뿌림
                    Add(p);
                }
            }
            else
            {
                destroyedCount = 0;
            }
        }

        /// <summary>
        /// Returns the shared pointList, cleared first. The list is empty when no CoffeeTile exists
        /// or no candidate survives.
        /// </summary>
        private List<PointI> GetRandomCoffeePosition(List<PointI> actionPoints)
        {
            pointCandidates.Clear();
            pointList.Clear();

            if(EntitySystem.IsExist<CoffeeTile>() == false)
            {
                return pointList;
            }

            // 기 존재 커피로부터 인접한 곳을 찾아 후보지에 넣는다
            foreach(var c in EntitySystem.Enumerable<CoffeeTile>())
            {
                // Inactive coffee entities do not spread.
                if(c.IsActive() == false) continue;

                TryAddToCandidates(c.Cell.NextTop);
                TryAddToCandidates(c.Cell.NextBottom);
                TryAddToCandidates(c.Cell.NextLeft);
                TryAddToCandidates(c.Cell.NextRight);
            }

            // 커피가 제외되는 곳에서 자동으로 매치가 될 수 있는 후보도 제거한다
            if(0 < pointCandidates.Count
                && actionPoints != null)
            {
                var tempTiles = new List<PointI>();

                foreach(var actionPoint in actionPoints)
                {
                    var result = tester.MatchTest(actionPoint);
                    if(result.Success == true)
                    {
                        result.GetTiles(tempTiles);

                        foreach(var tile in tempTiles)
                        {
                            pointCandidates.Remove(tile);
                        }
                    }
                }
            }

            pointList.AddRange(pointCandidates);
            return pointList;
        }

        private void TryAddToCandidates(PointI cell)
        {
            // A candidate must be an unblocked, unlocked cell holding an idle ColorTile or
            // BombTile. Empty cells and other tile types never receive coffee.
            if(stageData.IsBlocked(cell) == true
                || grid.IsLocked(cell) == true)
            {
                return;
            }

            var tile = grid.GetTile(cell);
            if(tile is ColorTile
                || tile is BombTile)
            {
                if(tile.GetCurrentState() == Tile.State.Idle)
                {
                    pointCandidates.Add(cell);
                }
            }
        }

        private void RemoveCoffeeFromContainer(PointI cell)
        {
            // Remove returns false when the cell held no coffee, so a repeated removal neither
            // counts nor notifies.
            var result = coffee.Remove(cell);
            if(result == true)
            {
                destroyedCount++;

                coffeeCountUpdate.Dispatch();
            }
        }
    }
}
