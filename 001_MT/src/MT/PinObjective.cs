/*
 * Tracks a goal of destroying pins by counting Tile.Destroyed messages for PinTile that are not
 * marked StillAlive. For the auto player it targets idle pins on unlocked cells and scores cells
 * by the exact type PinTile. The counts must be set before base.OnSetup, because that call
 * refreshes RemainCount and Progress.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 목표: 핀 파괴
    /// </summary>
    public class PinObjective : Objective
    {
        [Injection] private Grid grid;
        #region Method
        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        protected override bool OnSetup(ObjectiveInfo info)
        {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;
            return base.OnSetup(info);
        }

        /// <summary>
        /// A pin that is not idle, or whose cell is locked, is left out of the single priority
        /// list.
        /// </summary>
        public override List<List<PointI>> GetObjectiveTargets()
        {
            ClearTargetLists();
            int firstPriority = 0;
            AddTargetList(firstPriority);
            foreach (var pin in EntitySystem.Enumerable<PinTile>())
            {
                if (!pin.IsKindOfIdleState())
                {
                    continue;
                }
                // 락이 이미 걸려있는 경우, 타겟으로 하지 않음
                // 단, 해당 칸에 있는 블럭만 파괴하는 경우 락이 걸리지 않기때문에 캐치안됨
                if (!grid.IsLocked(pin.Cell))
                {
                    ObjectivePriorityList[firstPriority].Add(pin.Cell);
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            // typeof returns System.Type, so GetScoreType takes its type branch and only exact
            // PinTile cells score Objective.
            return GetScoreByHit(targetCells, dType, typeof (PinTile));
        }

        #region Event
        [Handler]
        private void Handler(Tile.Destroyed msg)
        {
            // ContainableLevelOverlayTile sends StillAlive = true for hits that only lower a
            // level, and those messages are not counted.
            if (!(msg.Tile is PinTile) || msg.StillAlive)
            {
                return;
            }

            if (IsCompleted)
            {
                return;
            }

            CollectedCount++;

            UpdateObjective();

            // The equality test fires Completed exactly once, at the moment the goal is reached.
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
        /// Passes true to GetTileCount together with the caller's options.
        /// </summary>
        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
        {
            return Grid.GetTileCount<PinTile>(true, options);
        }

        #endregion //Method
    }
}
