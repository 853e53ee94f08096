/*
 * Tracks a goal of destroying pudding tiles by counting Tile.Destroyed messages for PuddingTile
 * that are not marked StillAlive. For the auto player it borrows a temporary PuddingTile from the
 * pool as a comparison probe, used both to find target cells and to score cells, and returns it to
 * the pool before each method returns. It also registers the three pudding spawn types so that
 * generators able to spawn pudding can be recognised.
 */
using System.Collections.Generic;
using Melvezo;
using MT;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 목표: 푸딩 파괴
    /// </summary>
    public class PuddingObjective : Objective
    {
        #region Method
        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        protected override bool OnSetup(ObjectiveInfo info)
        {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;
            // Adds the pudding spawn types that IsObjectiveSpawnGenerator checks generators
            // against.
            ObjectiveSpawnTile.Add(SpawnTile.PuddingLv1);
            ObjectiveSpawnTile.Add(SpawnTile.PuddingLv2);
            ObjectiveSpawnTile.Add(SpawnTile.PuddingLv3);

            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets()
        {
            ClearTargetLists();
            int firstPriority = 0;
            AddTargetList(firstPriority);

            // Returns the cleared list early when no PuddingTile exists, so no probe is spawned.
            if (!EntitySystem.IsExist<PuddingTile>())
            {
                return ObjectivePriorityList;
            }
            // The probe is only a comparison argument. Each grid tile's own IsSameKindOfTarget
            // decides, so a container with CubeHitIncludedTile matches when the tile it holds
            // does.
            PuddingTile puddingTile = PuddingTile.Spawn(1);

            foreach (var tile in EntitySystem.Enumerable<Tile>())
            {
                if (!tile.IsKindOfIdleState())
                {
                    continue;
                }
                if (tile.IsSameKindOfTarget(puddingTile) && tile.IsActive() && !Grid.IsLocked(tile.Cell))
                {
                    ObjectivePriorityList[firstPriority].Add(tile.Cell);
                }
            }

            // 임시생산된 puddingTile 제거
            PuddingTile.Despawn(puddingTile);
            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            // test is declared as Tile so that T is inferred as Tile, which sends GetScoreType
            // down its same-kind branch.
            Tile test = PuddingTile.Spawn(1);
            var dic = GetScoreByHit(targetCells, dType, test);
            PuddingTile.Despawn((PuddingTile) test);
            return dic;
        }

        #region Event
        /// <summary>
        /// 푸딩타일의 파괴 이벤트 감지
        /// </summary>
        /// <param name="msg"></param>
        [Handler]
        private void Handler(Tile.Destroyed msg)
        {
            // Hits that leave the pudding alive, reported with StillAlive set, are not counted.
            if (!(msg.Tile is PuddingTile) || msg.StillAlive)
            {
                return;
            }

            if (IsCompleted)
            {
                return;
            }

            CollectedCount++;

            UpdateObjective();

            if (ObjectiveCount == CollectedCount)
            {
                IsCompleted = true;
                DispatchCompleted();
            }
            DispatchChanged();
        }
        #endregion //Event

        protected override void UpdateObjective()
        {
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / (float) ObjectiveCount;
        }

        /// <summary>
        /// Counts PuddingTile entities in the grid, passing true along with the caller's options.
        /// </summary>
        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
        {
            return Grid.GetTileCount<PuddingTile>(true, options);
        }
        #endregion //Method
    }
}
