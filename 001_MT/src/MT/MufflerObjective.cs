/*
 * Tracks a goal of clearing muffler pieces and counts each destroyed piece head once. For the auto
 * player it picks one random cell from each muffler piece as a target, skipping any piece whose
 * cells have a ButterflyBomb lock. It also scores the cells the muffler reports as hit. Piece
 * progress comes from the muffler's own cell counts, while the goal count comes from destroy
 * messages.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 목표: 머플러 조각 제거
    /// </summary>
    public class MufflerObjective : Objective
    {
        // --------------------------------------------------------------------------------------------- //
        // 블럭 search용
        // --------------------------------------------------------------------------------------------- //
        [Injection] private Muffler muffler;
        /// <summary>
        /// Holds cells whose destroy message has already been counted, so a repeated message for
        /// the same cell adds nothing. It is emptied in OnCleanup.
        /// </summary>
        private HashSet<PointI>     destroyedMufflerHeads = new HashSet<PointI>();

        /// <summary>
        /// Holds the cells already covered by a muffler piece during the current
        /// GetObjectiveTargets pass, so that each piece yields at most one target.
        /// </summary>
        private HashSet<PointI> blockedTargets = new HashSet<PointI>();

        #region Method
        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        /// <summary>
        /// The counts are set before base.OnSetup because that call runs UpdateObjective.
        /// </summary>
        protected override bool OnSetup(ObjectiveInfo info)
        {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;
            return base.OnSetup(info);
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            destroyedMufflerHeads.Clear();
            this.blockedTargets.Clear();
        }

        /// <summary>
        /// Builds a single priority list. For example, if one piece covers cells a, b and c,
        /// reaching a marks all three as covered and adds one of them at random. Later, b and c are
        /// skipped.
        /// </summary>
        public override List<List<PointI>> GetObjectiveTargets()
        {
            ClearTargetLists();
            int firstPriority = 0;
            AddTargetList(firstPriority);                  // priority0
            this.blockedTargets.Clear();

            List<PointI> cells = muffler.GetMufflerPointList();

            foreach (var cell in cells)
            {
                // 타겟이 이미 존재하면 타겟 리스트에 추가할 필요없음
                if (this.blockedTargets.Contains(cell))
                {
                    continue;
                }
                var mufflerSet = muffler.GetContainedMufflerSet(cell);
                this.blockedTargets.AddRange(mufflerSet);

                // 한 머플러조각에 걸린 블럭 중 하나라도 폭탄 블럭이 걸려있으면, 타겟으로 추가되면 안됨
                bool isBomb = false;
                foreach (var mCell in mufflerSet)
                {
                    // A ButterflyBomb among the entities locked on any cell of the piece
                    // disqualifies the whole piece.
                    HashSet<EntityBase> hashSet = Grid.GetLockedEntities(mCell);
                    foreach (var entityBase in hashSet)
                    {
                        if (entityBase is ButterflyBomb)
                        {
                            isBomb = true;
                            break;
                        }
                    }
                    if (isBomb)
                    {
                        break;
                    }
                }
                if (!isBomb)
                {
                    // UnityEngine.Random.Range with integer bounds never returns the upper bound,
                    // so the index stays in the range 0 to Count - 1.
                    ObjectivePriorityList[firstPriority].Add(mufflerSet[UnityEngine.Random.Range(0, mufflerSet.Count)]);
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            // The cells come from a HashSet, so they are distinct and Dictionary.Add cannot meet a
            // duplicate key.
            HashSet<PointI> cells = muffler.GetHitCells(workCells, targetCells, dType);
            var dic = new Dictionary<PointI, AutoPlay.Score>();
            foreach (var cell in cells)
            {
                dic.Add(cell, AutoPlay.Score.Objective);
            }
            return dic;
        }

        #region Event
        /// <summary>
        /// 머플러 개별 조각의 파괴 이벤트 감지
        /// </summary>
        /// <param name="msg"></param>
        [Handler]
        private void Handler(Muffler.SetDestroyed msg)
        {
            // HashSet.Add returns false for a cell seen before, so that message is ignored.
            if (!destroyedMufflerHeads.Add(msg.Cell))
            {
                return;
            }

            if (IsCompleted)
            {
                return;
            }

            CollectedCount++;

            UpdateObjective();

            // The equality test fires Completed only at the moment the count reaches the goal.
            // After that, IsCompleted stops any further counting.
            if (ObjectiveCount == CollectedCount)
            {
                IsCompleted = true;
                DispatchCompleted();
            }
            // Changed is sent on every counted piece, and after Completed when the goal is
            // reached.
            DispatchChanged();
        }
        #endregion //Event
        #endregion //Method

        public override float GetPieceProgress()
        {
            // For example, with 10 initial cells and 4 remaining, progress is 1 - 0.4 = 0.6,
            // clamped to the range 0 to 1.
            return Mathf.Clamp(1f - (float)this.muffler.CurrentCellCount / (float)this.muffler.InitialCellCount, 0f, 1f);
        }
        public override int GetPieceCount()
        {
            return this.muffler.CurrentCellCount;
        }
        protected override void UpdateObjective()
        {
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / (float) ObjectiveCount;
        }
        /// <summary>
        /// Counts the cells in the grid selection that still hold a muffler.
        /// </summary>
        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
        {
            int foundCount = 0;
            var cells = Grid.GetCells(options);
            foreach (var cell in cells)
            {
                if (muffler.ExistMuffler(cell))
                {
                    foundCount++;
                }
            }
            return foundCount;
        }
    }
}
