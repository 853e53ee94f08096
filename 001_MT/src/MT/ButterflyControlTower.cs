/*
 * Picks the cell each butterfly bomb will fly to. A list of candidate cells comes from the grid's
 * active cells, or from a tutorial's forced cells. Each TargetQuery rescores those candidates and
 * then picks at random among the top-scoring cells that are not ignored. Event handlers keep the
 * ignore set current: a cell is ignored while a bomb flies toward it or while the grid has it
 * locked. Scoring favours cells of unfinished objectives, and switches to a simple tile and bomb
 * count once stage-clear processing starts.
 */
using Melvezo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class ButterflyControlTower : ResettableEntity
	{
		[Injection]
		private Grid grid;
		[Injection]
		private Muffler muffler;

		/// <summary>
		/// Best objective score per cell. It is rebuilt on every scoring pass outside stage clear,
		/// and a higher value means an earlier target group.
		/// </summary>
		private Dictionary<PointI, int> objectiveScores = new Dictionary<PointI, int>();
		private List<Target> targets = new List<Target> ();
		/// <summary>
		/// Cells skipped when picking a target. Flight starts and grid locks add to it; flight ends
		/// and unlocks remove from it.
		/// </summary>
		private HashSet<PointI> ignoreCells = new HashSet<PointI> ();
		/// <summary>
		/// Used only to detect a cell being targeted twice, or released without having been
		/// targeted.
		/// </summary>
		private HashSet<PointI> targetedCells = new HashSet<PointI> ();
		/// <summary>
		/// Scratch list for the candidates tied at the top score, reused across queries.
		/// </summary>
		private List<Target> temp = new List<Target> ();
		/// <summary>
		/// True while the candidate list holds tutorial-forced cells. The next query uses them once
		/// and then restores the full active-cell list.
		/// </summary>
		private bool isFixAimTarget = false;
        /// <summary>
        /// Only OnSetup clears this, so scoring stays in stage-clear mode for the rest of the
        /// stage.
        /// </summary>
        private bool isStageClearProcessing = false;

		public class Target
		{
			public PointI Cell;
			public int Score;
		}

		public class TargetQuery : QueryBase
		{
			public ButterflyBomb Bomb;
			[QueryReply]
			public PointI TargetCell;
		}

        public ButterflyControlTower()
        {
        }

        protected override bool OnSetup()
        {
			UpdateTargetCells (grid.ActiveCells);
			isFixAimTarget = false;
            isStageClearProcessing = false;

            return true;
		}

		protected override void OnCleanup()
		{
			targets.Clear ();
			targetedCells.Clear ();
		}

		public override void Update()
        {
        }

		[Handler]
		private bool Handler(TargetQuery qry)
		{
            // With no bomb, INVALID_CELL is passed as the origin that the dye objective check
            // uses.
            UpdateTargetScore(qry.Bomb!= null ? qry.Bomb.Cell : Coordinates.INVALID_CELL);
			// Sorting in descending order puts the highest scores first, which the loop below
			// relies on to stop at the first lower score.
			targets.Sort((Target lhs, Target rhs) => rhs.Score.CompareTo(lhs.Score)
            );

            bool succeeded = false;
			if (0 < targets.Count)
			{
                // The first non-ignored entry sets maxScore. Later entries with an equal score
                // join temp, and the first lower one ends the loop. For example, scores 5, 5, 4
                // with the first 5 ignored leave temp holding only the second 5 cell.
                int maxScore = int.MinValue;
                temp.Clear();
                foreach (var target in targets)
                {
					if (ignoreCells.Contains (target.Cell))
						continue;
                    maxScore = Mathf.Max(maxScore, target.Score);
                    if (target.Score < maxScore)
                        break;
                    temp.Add(target);
                }
                if (0 < temp.Count)
				{
                    // The integer overload of Random.Range excludes its upper bound, so any index
                    // in temp can be picked.
                    Target t = temp[UnityEngine.Random.Range(0, temp.Count)];
                    if(!Scouter.IsActive())
                        Debug.LogFormat("목표 선택: 위치={0}, 점수={1}", t.Cell, t.Score);

                    qry.TargetCell = t.Cell;
                    succeeded = true;
                }
            }
            // Forced tutorial cells apply to one query only, after which the candidates go back to
            // all active cells.
            if (isFixAimTarget)
            {
                UpdateTargetCells(grid.ActiveCells);
                isFixAimTarget = false;
            }
            // This is false when there are no candidates or every candidate is ignored, and
            // TargetCell is then left unset.
            return succeeded;
		}

		[Handler]
		private void Handler(Grid.ActiveAreaChanged msg)
		{
			UpdateTargetCells (grid.ActiveCells);
		}

		[Handler]
		private void Handler(StageTutorial.FixAimTargetUpdated msg)
		{
			// An empty forced list is ignored, which keeps the current candidates.
			if (0 < msg.Cells.Count)
			{
				UpdateTargetCells (msg.Cells);
				isFixAimTarget = true;
			}
		}

		[Handler]
		private void Handler(ButterflyBomb.FlightStart msg)
		{
			// HashSet.Add returns false for a duplicate, but the cell is still added to
			// ignoreCells below.
			if (!targetedCells.Add(msg.Bomb.Target))
				Debug.LogError ("이미 목표로 설정된 위치가 중복으로 목표로 설정됨 " + msg.Bomb.Target);
			ignoreCells.Add (msg.Bomb.Target);
		}

		[Handler]
		private void Handler(ButterflyBomb.FlightEnd msg)
		{
			if (!targetedCells.Remove (msg.Bomb.Target))
                Debug.LogError("목표에 존재하지 않는 위치가 목표에서 제거됨 " + msg.Bomb.Target);
			ignoreCells.Remove (msg.Bomb.Target);
		}

		[Handler]
		private void Handler(Grid.Locked msg)
		{
			ignoreCells.Add (msg.Cell);
		}

        [Handler]
        private void Handler(Grid.Unlocked msg)
        {
            ignoreCells.Remove(msg.Cell);
        }

        [Handler]
        private void Handler(StageFinishDirect.StageClearProcessing msg)
        {
            isStageClearProcessing = true;
        }

        private void UpdateTargetCells(IEnumerable<PointI> cells)
		{
            // Only cells still active on the grid are kept, and each starts at score 0 until the
            // next scoring pass.
            targets.Clear ();
            foreach (var cell in cells)
            {
                if (!grid.ActiveCells.Contains(cell))
                    continue;
                targets.Add(new Target { Cell = cell });
            }
            return;
		}

        void UpdateTargetScore(PointI from)
        {
            // During stage clear, a cell scores 0 when empty, 1 for any tile and 2 for a bomb
            // tile.
            if(isStageClearProcessing)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    var target = targets[i];

                    target.Score = 0;

                    Tile t = grid.GetTile(target.Cell, false);

                    if (t != null)
                    {
                        target.Score++;
                    }

                    if (t is BombTile)
                    {
                        target.Score++;
                    }
                }

                return;
            }
            
            objectiveScores.Clear();

            // Tracks the lowest objective score recorded. It starts at 0, so it is 0 or negative.
            int score = 0;
            foreach (Objective objective in EntitySystem.Enumerable<Objective>())
            {
                if (objective.IsCompleted)
                    continue;
                
                // A dye objective counts only if it can spread from the bomb's origin or if any
                // dye bottle tile exists.
                if (objective is DyeObjective)
                {
                    DyeObjective dyeObjective = (DyeObjective)objective;
                    List<DyeBottleTile> bottleTiles = EntitySystem.GetSnapshotList<DyeBottleTile>();
                    if (!dyeObjective.IsSpread(from) && bottleTiles.Count == 0)
                    {
                        continue;
                    }
                }


                BombObjective bombObjective = objective as BombObjective;
                    
                // Target groups are ranked by their order. Cells of the first contributing group
                // get 0, the next contributing group gets -1, and so on. A group that scores no
                // new cells does not lower the rank.
                int value = 0;
                // This local shadows the field, which is why the final loop uses this.targets.
                List<List<PointI>> targets = objective.GetObjectiveTargets();
                for(int i = 0; i < targets.Count; i++)
                {
                    List<PointI> cells = targets[i];
                    int targetCount = 0;
                    foreach (PointI cell in cells)
                    {
                        // Muffler cells are skipped, except by the muffler objective itself.
                        if (!(objective is MufflerObjective) && muffler.IsMufflerCell(cell))
                            continue;

                        int cellScore = value;
                        BombTile bombTile = grid.GetTile<BombTile>(cell, false);
                        // A bomb tile that is not the bomb this objective needs is worth one less.
                        if(bombTile != null && !(bombObjective != null && bombObjective.IsTargetBomb(bombTile.BombType)))
                        {
                            cellScore -= 1;
                        }
                            
                        // A cell keeps the highest score that any group or objective gave it.
                        if (objectiveScores.ContainsKey(cell) && objectiveScores[cell] >= cellScore)
                            continue;

                        objectiveScores.AddOrUpdate(cell, cellScore);
                        score = Mathf.Min(score, cellScore);
                        targetCount += 1;
                    }
                    if (targetCount > 0)
                        value -= 1;
                }
            }

            // The shift maps the lowest recorded objective score to 2. For example, scores 0, -1
            // and -2 give minus = 4 and cell scores of 4, 3 and 2. Other occupied cells score 1
            // and empty ones 0, so objective cells always rank above them.
            int minus = 2 - score;
            for (int i = 0; i < this.targets.Count; i++)
            {
                var target = this.targets[i];

                target.Score = 0;
                if (objectiveScores.ContainsKey(target.Cell))
                {
                    target.Score += objectiveScores[target.Cell] + minus;
                }
                else if (!grid.IsEmpty(target.Cell))
                {
                    target.Score += 1;
                }
            }
        }
	}
}
