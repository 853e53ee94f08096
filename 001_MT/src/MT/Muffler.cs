/*
 * Tracks chains of shutter cells read from stage data. Once tiles are deployed it copies each
 * chain, spawns one view per cell and deactivates those grid cells. Matches next to a chain, color
 * tiles destroyed by a cube bomb next to a chain, and bomb blasts inside a chain each break the
 * chain's tail cell. Each match or root bomb breaks a chain at most once, tracked in a per-chain
 * hit table that is emptied when the match or bomb completes. Breaking takes two steps: Destroy
 * breaks the tail view and reopens its grid cell, and the chain list shrinks only when the view
 * reports MufflerView.Destroyed.
 */
using Melvezo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class Muffler : Gimmick
    {
        public int InitialCellCount { get; protected set; }
        /// <summary>
        /// Drops as soon as Destroy removes a cell from the hash set, which can be before the chain
        /// list itself shrinks.
        /// </summary>
        public int CurrentCellCount
        {
            get { return this.cells.Count; }
        }

        /// <summary>
        /// True only when stage data supplied at least one chain; every handler returns early while
        /// false, so a stage without mufflers ignores all messages.
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Setup always succeeds; the chains are read later, in the Stage.TileDeployed handler.
        /// </summary>
        protected override bool OnSetup()
        {
            return true;
        }

        /// <summary>
        /// Empties each inner hit table and chain before dropping them, and returns every view to
        /// the pool.
        /// </summary>
        protected override void OnCleanup()
        {
            this.cells.Clear();

            foreach (var hits in this.mufflerHits) { hits.Clear(); }
            this.mufflerHits.Clear();

            foreach (var set in this.mufflerSets) { set.Clear(); }
            this.mufflerSets.Clear();

            foreach (var view in this.views.RawList)
            {
                EntityPool<MufflerView>.Despawn(view);
            }
            this.views.Clear();
        }

        [Handler]
        private void Handler(Stage.TileDeployed msg)
        {
            // Sized to the stage before any view is stored, so views can be indexed by cell.
            this.views.SetSize(this.stageData.Size);

            foreach (var muffler in this.stageData.Mufflers)
            {
                // Each chain is copied into a new list, so dropping tail cells later leaves the
                // stage data's list alone; its hit table sits at the same index.
                var set = new List<PointI>();
                set.AddRange(muffler.Cells);
                this.mufflerSets.Add(set);
                this.mufflerHits.Add(new Dictionary<EntityBase, EntityBase>());
                this.cells.AddRange(set);
            }
            this.IsActive = (this.mufflerSets.Count > 0);

            // Views need the chain order to know their neighbours, and the shutters then close
            // every chain cell on the grid.
            AddMufflerViews();
            AddShutters();

            // Taken after all chains are merged into the hash set, so a cell listed in two chains
            // counts once.
            this.InitialCellCount = this.CurrentCellCount;

            new Initialized().Dispatch();
        }

        public class SetDestroyed : MessageBase
        {
            public PointI Cell;
        }

        public class Destroyed : MessageBase
        {
            public PointI Cell;
        }

        /// <summary>
        /// Shrinks every chain holding the destroyed cell by dropping its last entry, since Destroy
        /// targets the tail; an emptied chain announces SetDestroyed with that cell, otherwise the
        /// new tail view switches to its tail sprite.
        /// </summary>
        [Handler]
        private void Handler(MufflerView.Destroyed msg)
        {
            if (this.IsActive == false) { return; }

            foreach (var set in this.mufflerSets)
            {
                if (set.Contains(msg.Cell))
                {
                    set.RemoveAt(set.Count - 1);

                    if (set.Count == 0)
                    {
                        this.setDestroyedMsg.Cell = msg.Cell;
                        this.setDestroyedMsg.Dispatch();
                    }
                    else
                    {
                        this.views[set[set.Count - 1]].ChangeToTailSprite();
                    }
                }
            }
        }

        /// <summary>
        /// A blast on any cell of a chain breaks that chain's tail, not the blasted cell.
        /// </summary>
        [Handler]
        private void Handler(Bomb.DestroyCell msg)
        {
            if (this.IsActive == false) { return; }

            if (this.cells.Contains(msg.Cell))
            {
                // Hits are recorded against the spawning bomb when it is a Bomb, so a bomb and the
                // bombs it spawned share one hit per chain; the key stays the actual bomb so its
                // completion can release the entry.
                var bomb = msg.Bomb.Spawner as Bomb ?? msg.Bomb;

                // Bomb당 Muffler Set 하나만
                for (var i = 0; i < this.mufflerSets.Count; ++i)
                {
                    if (this.mufflerSets[i].Contains(msg.Cell) && !this.mufflerHits[i].ContainsValue(bomb))
                    {
                        this.mufflerHits[i].Add(msg.Bomb, bomb);
                        Destroy(i);
                    }
                }
            }
        }

        [Handler]
        private void Handler(Tile.Destroyed msg)
        {
            if (this.IsActive == false) { return; }

            // Only matches and cube-bomb destruction of color tiles count; other destroy types and
            // tiles are ignored.
            if (!(msg.DestroyType == DestroyType.Bomb && msg.OrderEntity is CubeBomb && msg.Tile is ColorTile)
              && msg.DestroyType != DestroyType.Match)
            {
                return;
            }

            // For each chain not yet hit by this order entity, a destroyed cell orthogonally next
            // to any chain cell breaks the tail, and the break stops scanning that chain. Example:
            // chain [(2,2),(2,3)] and a match clearing a cell beside (2,2) still removes the tail
            // (2,3).
            for (var i = 0; i < this.mufflerHits.Count; ++i)
            {
                if (this.mufflerHits[i].ContainsValue(msg.OrderEntity))
                {
                    continue;
                }

                foreach (var p in this.mufflerSets[i])
                {
                    if (msg.Cell == p.NextTop
                      || msg.Cell == p.NextBottom
                      || msg.Cell == p.NextRight
                      || msg.Cell == p.NextLeft)
                    {
                        this.mufflerHits[i].Add(msg.OrderEntity, msg.OrderEntity);
                        Destroy(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Releases the finished bomb's hit entries so a later blast can hit the same chains again.
        /// </summary>
        [Handler]
        private void Handler(Bomb.Complete msg)
        {
            if (this.IsActive == false) { return; }

            CheckAndRemoveHitEntity(msg.Bomb);
        }

        [Handler]
        private void Handler(Bomb.Bursted msg)
        {
            if (this.IsActive == false) { return; }

            // 더블라운드는 분리됐다가 재결합되기 때문에 참조값 해제
            if (msg.Bomb is DoubleRoundBomb)
            {
                CheckAndRemoveHitEntity(msg.Bomb);
            }
        }

        /// <summary>
        /// Same release for a finished match.
        /// </summary>
        [Handler]
        private void Handler(Match.Complete msg)
        {
            if (this.IsActive == false) { return; }

            CheckAndRemoveHitEntity(msg.Match);
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching the tracked cells.
        /// </summary>
        public List<PointI> GetMufflerPointList()
        {
            return this.cells.ToList();
        }

        /// <summary>
        /// Returns the live chain lists, not copies; changing them changes which tail Destroy
        /// breaks.
        /// </summary>
        public List<List<PointI>> GetMufflerSets()
        {
            return this.mufflerSets;
        }

        public bool IsMufflerCell(PointI cell)
        {
            return this.cells.Contains(cell);
        }

        /// <summary>
        /// Same check as IsMufflerCell: a cell stays listed until its view is destroyed.
        /// </summary>
        public bool ExistMuffler(PointI cell)
        {
            return this.cells.Contains(cell);
        }

        /// <summary>
        /// Returns the first chain holding the cell, or null when none does; the list returned is
        /// live.
        /// </summary>
        public List<PointI> GetContainedMufflerSet(PointI cell)
        {
            foreach (var set in this.mufflerSets)
            {
                if (set.Contains(cell))
                {
                    return set;
                }
            }

            return null;
        }

        /// <summary>
        /// Predicts which chain cells a destruction would touch, at most one per chain: for a bomb,
        /// the first target cell found inside each chain; otherwise the first neighbour of a work
        /// cell inside the chain, tried Top, Bottom, Right, Left. Cells already collected are
        /// skipped, so two chains never report the same cell; workCells is ignored for bombs and
        /// targetCells for other types.
        /// </summary>
        public HashSet<PointI> GetHitCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            var cells = new HashSet<PointI>();

            if (dType == DestroyType.Bomb)
            {
                foreach (var set in this.mufflerSets)
                {
                    foreach (var cell in targetCells)
                    {
                        if (set.Contains(cell) && cells.Contains(cell) == false)
                        {
                            cells.Add(cell);
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (var set in this.mufflerSets)
                {
                    foreach (var cell in workCells)
                    {
                        if (cells.Contains(cell + PointI.Top) == false && set.Contains(cell + PointI.Top))
                        {
                            cells.Add(cell + PointI.Top);
                            break;
                        }
                        if (cells.Contains(cell + PointI.Bottom) == false && set.Contains(cell + PointI.Bottom))
                        {
                            cells.Add(cell + PointI.Bottom);
                            break;
                        }
                        if (cells.Contains(cell + PointI.Right) == false && set.Contains(cell + PointI.Right))
                        {
                            cells.Add(cell + PointI.Right);
                            break;
                        }
                        if (cells.Contains(cell + PointI.Left) == false && set.Contains(cell + PointI.Left))
                        {
                            cells.Add(cell + PointI.Left);
                            break;
                        }
                    }
                }
            }

            return cells;
        }

        public class Initialized : MessageBase { }

        /// <summary>
        /// Every unbroken chain cell, across all chains.
        /// </summary>
        private HashSet<PointI> cells = new HashSet<PointI>();
        /// <summary>
        /// Chains in stage order, head first; the last entry is the tail that Destroy breaks.
        /// </summary>
        private List<List<PointI>> mufflerSets = new List<List<PointI>>();
        /// <summary>
        /// Per chain, maps each entity that hit it to the match or root bomb it counts as; parallel
        /// by index to mufflerSets.
        /// </summary>
        private List<Dictionary<EntityBase, EntityBase>> mufflerHits = new List<Dictionary<EntityBase, EntityBase>>();

        private List2D<MufflerView> views = new List2D<MufflerView>();

        /// <summary>
        /// Message instances are reused, so Cell is overwritten on each dispatch.
        /// </summary>
        private SetDestroyed setDestroyedMsg = new SetDestroyed();
        private Destroyed destroyedMsg = new Destroyed();

        [Injection] private StageData stageData = null;
        [Injection] private Grid grid = null;

        private void AddMufflerViews()
        {
            foreach (var set in this.mufflerSets)
            {
                for (var i = 0; i < set.Count; ++i)
                {
                    // Each view gets offsets to its previous and next chain cell, Zero at the
                    // ends; for chain [(2,3),(3,3),(3,4)] the middle cell gets from (-1,0) and to
                    // (0,1).
                    var from = (i == 0) ? PointI.Zero : (set[i - 1] - set[i]);
                    var to = (i == set.Count - 1) ? PointI.Zero : (set[i + 1] - set[i]);
                    AddMufflerView(set[i], from, to);
                }
            }
        }

        private void AddMufflerView(PointI cell, PointI from, PointI to)
        {
            var view = EntityPool<MufflerView>.Spawn(cell, from, to);
            view.Position = cell.ToVector2();
            this.views[cell] = view;
        }

        private void AddShutters()
        {
            foreach (var set in this.mufflerSets)
            {
                foreach (var cell in set)
                {
                    this.grid.DeactivateCell(cell, this);
                }
            }
        }

        /// <summary>
        /// If the tail view's Destroy returns false nothing changes; on success the grid cell
        /// reopens and leaves the hash set, while the chain entry is removed later by the
        /// MufflerView.Destroyed handler.
        /// </summary>
        private void Destroy(int index)
        {
            var shutterCells = this.mufflerSets[index];
            // An emptied chain has no tail left, so further hits do nothing.
            if (shutterCells.Count == 0) { return; }

            var cell = shutterCells[shutterCells.Count - 1];

            if (this.views[cell].Destroy())
            {
                this.grid.ActivateCell(cell, this);
                this.cells.Remove(cell);

                this.destroyedMsg.Cell = cell;
                this.destroyedMsg.Dispatch();
            }
        }

        /// <summary>
        /// Removes the entity from every chain's hit table, freeing those chains for future hits.
        /// </summary>
        private void CheckAndRemoveHitEntity(EntityBase e)
        {
            foreach (var hits in mufflerHits)
            {
                if (hits.ContainsKey(e))
                {
                    hits.Remove(e);
                }
            }
        }
    }
}
