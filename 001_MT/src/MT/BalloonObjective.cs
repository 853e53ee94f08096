/*
 * Tracks a goal of destroying a set number of balloon tiles. OnSetup takes the target from the
 * objective info and zeroes the tally. Each Tile.Destroyed message for a balloon that did not
 * survive the hit adds one and refreshes RemainCount and Progress. The completed event is raised
 * when the tally reaches the target, followed by the changed event. GetObjectiveTargets and
 * GetScoreCells supply the cells of idle, active, unlocked balloons and a hit-score map built
 * against a sample balloon.
 */
using System.Collections.Generic;
using static MT.AutoPlay;
using Melvezo;
using DG.Tweening;
using MT;

namespace MT
{
	public class BalloonObjective : Objective
	{
		public BalloonObjective()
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
			foreach (var tile in EntitySystem.Enumerable<BalloonTile>())
			{
				if (false == tile.IsKindOfIdleState())
				{
					continue;
				}

				// 파괴
				if (tile.IsActive() && false == Grid.IsLocked(tile.Cell))
				{
					ObjectivePriorityList[depth].Add(tile.Cell);
				}
			}

			return ObjectivePriorityList;
		}

		public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
		{
			// A temporary balloon acts only as the sample tile for scoring and is despawned before
			// the map is returned.
			Tile test = BalloonTile.Spawn(1);
			var scoreCells = GetScoreByHit(targetCells, dType, test);

			BalloonTile.Despawn(test as BalloonTile);

			return scoreCells;
		}

		//
		// Handler & msg.
		//

		[Handler]
		void Handler(Tile.Destroyed msg)
		{
			if (false == (msg.Tile is BalloonTile))
			{
				return;
			}

			// A hit that leaves the tile alive does not count; only its final destruction adds to
			// the tally.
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
			return Grid.GetTileCount<BalloonTile>(true, options);
		}
	}
}
