/*
 * Models how tiles fall across the stage grid. At setup, every stage cell gets a GravityInfo
 * holding its fall target, the two diagonal targets beside it, and flags for which orthogonal
 * neighbours pour straight into it. Grid, generator and portal messages then call UpdateCell,
 * which spreads an Activated flag downstream through the shared queue. That flag tells each cell
 * whether a supply of droppable tiles reaches it. GetNextCell combines both to pick a tile's next
 * cell.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace MT
{
    public class Gravity : ResettableEntity
    {
        [Injection] StageData stageData;
        [Injection] Grid grid;

        /// <summary>
        /// Neighbour fields are fixed by CreateGravityInfo, while Activated and ActivatedTopCells
        /// change as UpdateCell runs.
        /// </summary>
        public class GravityInfo
        {
            public PointI Pos { get; set; }
            public PointI Next { get; set; }
            public PointI Left { get; set; }
            public PointI Right { get; set; }
            public PointI NextLeft { get; set; }
            public PointI NextRight { get; set; }
            /// <summary>
            /// Currently activated cells whose Next, NextLeft or NextRight is this cell; a
            /// non-empty set activates this cell unless its tile or a bomb lock overrides it.
            /// </summary>
            public HashSet<PointI> ActivatedTopCells = new HashSet<PointI>();
            public bool Activated { get; set; }
            /// <summary>
            /// Set once in OnSetup: true when the neighbour on that side falls straight into this
            /// cell.
            /// </summary>
            public bool FromTop { get; set; }
            public bool FromLeft { get; set; }
            public bool FromRight { get; set; }
            public bool FromBottom { get; set; }
        }

        private Dictionary<PointI, GravityInfo> gravityInfos = new Dictionary<PointI, GravityInfo>();
        private HashSet<PointI> spawnCells = new HashSet<PointI>();
        private Dictionary<PointI, Portal> portals = new Dictionary<PointI, Portal>();
        /// <summary>
        /// Reused work list for UpdateCell, cleared on each call and grown while it is scanned.
        /// </summary>
        private List<PointI> queue = new List<PointI>();

        protected override bool OnSetup()
        {
            foreach (var cell in this.stageData.Cells)
            {
                var dir = this.stageData.GetGravity(cell);
                var info = this.CreateGravityInfo(cell, dir);
                // Dictionary.Add throws if Cells lists a cell twice.
                this.gravityInfos.Add(cell, info);
            }

            // A second pass is needed because the From flags read neighbours' Next, which exist
            // only once every info is built. Example: if the cell at Pos.NextTop has Next equal to
            // Pos, FromTop is true.
            foreach (var info in this.gravityInfos.Values)
            {
                info.FromTop = this.gravityInfos.ContainsKey(info.Pos.NextTop) && this.gravityInfos[info.Pos.NextTop].Next == info.Pos;
                info.FromLeft = this.gravityInfos.ContainsKey(info.Pos.NextLeft) && this.gravityInfos[info.Pos.NextLeft].Next == info.Pos;
                info.FromRight = this.gravityInfos.ContainsKey(info.Pos.NextRight) && this.gravityInfos[info.Pos.NextRight].Next == info.Pos;
                info.FromBottom = this.gravityInfos.ContainsKey(info.Pos.NextBottom) && this.gravityInfos[info.Pos.NextBottom].Next == info.Pos;
            }

            return true;
        }

        protected override void OnCleanup()
        {
            this.gravityInfos.Clear();
            this.spawnCells.Clear();
            this.portals.Clear();
        }

        [Handler]
        private void Handler(Generator.Setuped msg)
        {
            this.spawnCells.Add(msg.Generator.Cell);
            this.UpdateCell(msg.Generator.Cell);
        }

        [Handler]
        private void Handler(Portal.Setuped msg)
        {
            // Keyed by the exit cell, so a second portal with the same Out makes Add throw.
            this.portals.Add(msg.Portal.Info.Out, msg.Portal);
            this.UpdateCell(msg.Portal.Info.Out);
        }

        [Handler]
        private void Handler(Grid.Occupied msg)
        {
            this.UpdateCell(msg.Cell);
        }

        [Handler]
        private void Handler(Grid.Unoccupied msg)
        {
            this.UpdateCell(msg.Cell);
        }

        [Handler]
        private void Handler(Grid.Locked msg)
        {
            this.UpdateCell(msg.Cell);
        }


        [Handler]
        private void Handler(Grid.Unlocked msg)
        {
            this.UpdateCell(msg.Cell);
        }

        /// <summary>
        /// A straight fall wins. A diagonal slide needs IsSideBlockFixedOrBlocked to report that no
        /// activated feeder will refill the target, and NextLeft is tried before NextRight. Unknown
        /// cells, and cells with no free target, return pos itself, meaning no move.
        /// </summary>
        public PointI GetNextCell(PointI pos)
        {
            if (!this.gravityInfos.ContainsKey(pos))
                return pos;

            var info = this.gravityInfos[pos];

            var next = info.Next;
            if (this.grid.IsInside(next) && !this.stageData.IsBlocked(next) && this.grid.IsEmpty(next) && !this.grid.IsLocked(next))
                return next;

            var nextLeft = info.NextLeft;
            if (this.grid.IsInside(nextLeft) && !this.stageData.IsBlocked(nextLeft) && this.grid.IsEmpty(nextLeft) && !this.grid.IsLocked(nextLeft) && this.IsSideBlockFixedOrBlocked(nextLeft))
                return nextLeft;

            var nextRight = info.NextRight;
            if (this.grid.IsInside(nextRight) && !this.stageData.IsBlocked(nextRight) && this.grid.IsEmpty(nextRight) && !this.grid.IsLocked(nextRight) && this.IsSideBlockFixedOrBlocked(nextRight))
                return nextRight;

            return pos;
        }

        /// <summary>
        /// Unit step such as (0,1); the dictionary indexer throws KeyNotFoundException for an
        /// unknown pos.
        /// </summary>
        public PointI GetGravityDir(PointI pos)
        {
            var info = this.gravityInfos[pos];
            return info.Next - info.Pos;
        }

        public GravityInfo GetGravityInfo(PointI pos)
        {
            return this.gravityInfos[pos];
        }


        /// <summary>
        /// True when no neighbour that falls straight into pos is activated, so a diagonal slide
        /// cannot take the place of a tile arriving from its own feeder; unknown cells return
        /// false.
        /// </summary>
        private bool IsSideBlockFixedOrBlocked(PointI pos)
        {
            if (!this.gravityInfos.ContainsKey(pos))
                return false;

            var info = this.gravityInfos[pos];
            if (info.FromTop && this.gravityInfos.ContainsKey(info.Pos.NextTop) && this.gravityInfos[info.Pos.NextTop].Activated)
                return false;

            if (info.FromLeft && this.gravityInfos.ContainsKey(info.Pos.NextLeft) && this.gravityInfos[info.Pos.NextLeft].Activated)
                return false;

            if (info.FromRight && this.gravityInfos.ContainsKey(info.Pos.NextRight) && this.gravityInfos[info.Pos.NextRight].Activated)
                return false;

            if (info.FromBottom && this.gravityInfos.ContainsKey(info.Pos.NextBottom) && this.gravityInfos[info.Pos.NextBottom].Activated)
                return false;

            return true;
        }


        /// <summary>
        /// Breadth-first walk: each cell's state is recomputed, and only when Activated flips are
        /// its three downstream cells updated and enqueued, so the walk stops where nothing
        /// changes. A cell may be enqueued once per changed feeder.
        /// </summary>
        private void UpdateCell(PointI pos)
        {
            queue.Clear();
            queue.Add(pos);

            for (int i = 0; i < queue.Count; i++)
            {
                PointI cell = queue[i];

                GravityInfo info;
                if (!this.gravityInfos.TryGetValue(cell, out info))
                    continue;

                // Supply comes from a generator cell, an activated feeder, or a portal exit whose
                // portal holds a droppable tile.
                bool activated =
                    this.spawnCells.Contains(info.Pos) ||
                    info.ActivatedTopCells.Count > 0 ||
                    (this.portals.ContainsKey(info.Pos) && this.portals[info.Pos].IsContainDroppableTile());

                // An occupied cell ignores supply; its own tile's droppability decides.
                var tile = this.grid.GetTile(info.Pos, true);
                if (tile != null)
                    activated = tile.IsDroppable();

                // A ButterflyBomb or CubeBomb lock stops the flow whatever the tile or supply.
                if (this.grid.IsLocked<ButterflyBomb>(info.Pos) || this.grid.IsLocked<CubeBomb>(info.Pos))
                    activated = false;

                if (info.Activated != activated)
                {
                    info.Activated = activated;

                    AddQueue(info.Next, info);
                    AddQueue(info.NextLeft, info);
                    AddQueue(info.NextRight, info);
                }
            }
        }

        /// <summary>
        /// Updates top's membership in the target's ActivatedTopCells before enqueueing it, so the
        /// target reads the new count; cells without gravity info are skipped.
        /// </summary>
        private void AddQueue(PointI cell, GravityInfo top)
        {
            GravityInfo info;
            if (!this.gravityInfos.TryGetValue(cell, out info))
                return;

            if (top.Activated)
                info.ActivatedTopCells.Add(top.Pos);
            else
                info.ActivatedTopCells.Remove(top.Pos);

            this.queue.Add(cell);
        }

        /// <summary>
        /// A diagonal direction is logged and replaced by PointI.Bottom. The rest is cut to a unit
        /// step with Math.Sign, e.g. (0,3) becomes (0,1).
        /// </summary>
        private GravityInfo CreateGravityInfo(PointI pos, PointI gravityDir)
        {
            var info = new GravityInfo();
            info.Pos = pos;

            if (gravityDir.x != 0 && gravityDir.y != 0)
            {
                UnityEngine.Debug.LogErrorFormat("Invalid gravity direction.. (pos:{0}, gravityDir:{1})", pos, gravityDir);
                gravityDir = Melvezo.PointI.Bottom;
            }

            var dir = new PointI(Math.Sign(gravityDir.x), Math.Sign(gravityDir.y));
            info.Next = pos + dir;

            // forward is the sideways axis. For dir (0,1), forward is (1,0), so Left is pos+(1,0),
            // Right is pos-(1,0), and NextLeft/NextRight flank Next. A zero direction leaves every
            // neighbour equal to pos.
            PointI forward = dir.x == 0 ? new PointI(dir.y, 0) : new PointI(0, -dir.x);
            info.Left = pos + forward;
            info.Right = pos - forward;
            info.NextLeft = info.Next + forward;
            info.NextRight = info.Next - forward;

            return info;
        }

    }
}
