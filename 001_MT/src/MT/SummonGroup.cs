/*
 * Describes one summon batch. Select picks up to Count distinct cells from Cells whose tile is an
 * idle, unlocked ColorTile, and pairs each with an element type drawn at random. Target.Summon
 * then replaces that cell's tile with a new tile of the paired type. Both steps read the grid from
 * the StageDomain module at call time. Select does not lock anything; the cell is locked only
 * inside Summon.
 */
using System.Collections.Generic;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 소환 묶음: 후보 셀 중 일반 색 타일이 놓인 곳을 <see cref="Count"/>개 골라 <see cref="Elements"/>의 타일로 바꾼다.
    /// </summary>
    public class SummonGroup
    {
        public List<SummonElement> Elements = new List<SummonElement>();
        public List<PointI> Cells = new List<PointI>();
        public int Count;

        public class Target
        {
            public PointI Cell;
            public SummonType Type;

            /// <summary>
            /// 셀의 타일을 소환 타일로 바꾼다. 바꿀 수 없으면 null
            /// </summary>
            public Tile Summon(EntityBase orderEntity)
            {
                var grid = GetGrid();
                var origin = grid.GetTile(Cell, false);
                var tile = Spawn(Type);
                // An unhandled type returns null before the cell is locked, so the grid is left
                // untouched.
                if (tile == null)
                    return null;

                // The cell is locked with orderEntity while the old tile is exiled without a
                // destroy animation and the new tile is deployed, then unlocked with the same
                // entity.
                grid.Lock(Cell, orderEntity, false);
                if (origin != null)
                    origin.Exile(orderEntity, Tile.DestroyAnimation.None);
                tile.Deploy(Cell);
                grid.Unlock(Cell, orderEntity, false);
                return tile;
            }
        }

        public List<Target> Select()
        {
            var grid = GetGrid();
            var candidates = new List<PointI>();
            foreach (var cell in Cells)
            {
                var tile = grid.GetTile(cell, false);
                if (tile is ColorTile && tile.IsKindOfIdleState() && !grid.IsLocked(cell))
                    candidates.Add(cell);
            }

            var targets = new List<Target>();
            // The loop stops when Count targets are chosen or the candidates run out, and does
            // nothing when Elements is empty. Removing each picked cell prevents duplicate cells,
            // but element types can repeat. For example, Count 3 with 2 candidates returns 2
            // targets.
            while (targets.Count < Count && candidates.Count > 0 && Elements.Count > 0)
            {
                // Unity's int Range excludes the upper bound, so the index is always valid.
                int index = UnityEngine.Random.Range(0, candidates.Count);
                targets.Add(new Target
                {
                    Cell = candidates[index],
                    Type = Elements[UnityEngine.Random.Range(0, Elements.Count)].Type,
                });
                candidates.RemoveAt(index);
            }
            return targets;
        }

        /// <summary>
        /// The module is looked up again on every call.
        /// </summary>
        static Grid GetGrid() => GameSystem.FindModule<DomainModule<StageDomain>>().Domain.Grid;

        static Tile Spawn(SummonType type)
        {
            switch (type)
            {
                case SummonType.Homing: return BombTile.Spawn(BombType.Homing);
                case SummonType.Horizontal: return BombTile.Spawn(BombType.Horizontal);
                case SummonType.Vertical: return BombTile.Spawn(BombType.Vertical);
                case SummonType.Round: return BombTile.Spawn(BombType.Round);
                case SummonType.Cube: return BombTile.Spawn(BombType.Cube);
                case SummonType.Balloon: return BalloonTile.Spawn();
                case SummonType.BombBalloon: return BombBalloonTile.Spawn();
                case SummonType.Pudding: return PuddingTile.Spawn();
                case SummonType.Gemstone: return GemstoneTile.Spawn();
                case SummonType.GiftBoxRed: return GiftBoxTile.Spawn(TileColor.Red);
                case SummonType.GiftBoxGreen: return GiftBoxTile.Spawn(TileColor.Green);
                case SummonType.GiftBoxYellow: return GiftBoxTile.Spawn(TileColor.Yellow);
                case SummonType.GiftBoxBlue: return GiftBoxTile.Spawn(TileColor.Blue);
                case SummonType.GiftBoxCyan: return GiftBoxTile.Spawn(TileColor.Cyan);
                case SummonType.GiftBoxMagenta: return GiftBoxTile.Spawn(TileColor.Magenta);
                default: return null;
            }
        }
    }
}
