/*
 * Counts destroyed box tiles toward the target read from the objective info. The tally only
 * advances for boxes whose destroy message reports them gone, and only until the goal is
 * completed. Each counted box recomputes RemainCount and Progress and raises the changed event,
 * with the completed event first when the target is met. Targets are the cells of idle boxes that
 * are not locked.
 */
using System.Collections.Generic;
using static MT.AutoPlay;
using Melvezo;
using DG.Tweening;
using MT;

namespace MT
{
	public class BoxObjective : Objective
	{
		public BoxObjective()
		{
		}

		public int ObjectiveCount
		{
			get;
			private set;
		}

		public int CollectedCount
		{
			get;
			private set;
		}

		protected override bool OnSetup(ObjectiveInfo info)
		{
			ObjectiveCount = info.ObjectiveValue;
			CollectedCount = 0;
			return base.OnSetup(info);
		}

		//
		// Objective.
		//

		public override List<List<PointI>> GetObjectiveTargets()
		{
			ClearTargetLists();

			int depth = 0;
			AddTargetList(depth);

			// 수집해야하는 타일
			foreach (var tile in EntitySystem.Enumerable<BoxTile>())
			{
				if (false == tile.IsKindOfIdleState())
				{
					continue;
				}

				// 파괴
				if (false == Grid.IsLocked(tile.Cell))
				{
					ObjectivePriorityList[depth].Add(tile.Cell);
				}
			}

			return ObjectivePriorityList;
		}

		public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
		{
			// Scores are computed from the tile type, with no sample instance spawned.
			return GetScoreByHit(targetCells, dType, typeof(BoxTile));
		}

		//
		// Handler & msg.
		//

		[Handler]
		void Handler(Tile.Destroyed msg)
		{
			if (false == (msg.Tile is BoxTile))
			{
				return;
			}

			if (msg.StillAlive)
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

		//
		// Method.
		//

		protected override void UpdateObjective()
		{
			RemainCount = ObjectiveCount - CollectedCount;
			Progress = (float)CollectedCount / (float)ObjectiveCount;
		}

		protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
		{
			return Grid.GetTileCount<BoxTile>(true, options);
		}
	}
}
