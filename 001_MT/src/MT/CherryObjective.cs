/*
 * Collection goal for cherries, using the counting and sound handling of CollectableObjective.
 * Target cells are the idle, unlocked cotton tiles that IsSameKindOfTarget matches against a
 * sample cherry. When a cherry is destroyed for good, it is collected at its destroy cell. Scoring
 * hits a sample cherry, and the remaining count per scene is the number of cherry tiles on the
 * grid.
 */
using System.Collections.Generic;
using static MT.AutoPlay;
using Melvezo;
using DG.Tweening;
using MT;

namespace MT
{
	public class CherryObjective : CollectableObjective
	{
		public CherryObjective()
		{
		}

		protected override bool OnSetup(ObjectiveInfo info)
		{
			AddCollectSound("FlowerPotCount");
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

			// With no cotton tiles present, the empty list is returned without spawning a sample.
			if (false == EntitySystem.IsExist<CottonTile>())
				return ObjectivePriorityList;

			// The sample is used only for the matching test in the loop and is despawned after it.
			var tempIce = CherryTile.Spawn();

			// 수집해야하는 타일
			foreach (var tile in EntitySystem.Enumerable<CottonTile>())
			{
				if (false == tile.IsKindOfIdleState())
				{
					continue;
				}

				// 체리가 달려있는 타일
				if (tile.IsSameKindOfTarget(tempIce) && false == Grid.IsLocked(tile.Cell))
				{
					ObjectivePriorityList[depth].Add(tile.Cell);
				}
			}

			CherryTile.Despawn(tempIce);

			return ObjectivePriorityList;
		}

		public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
		{
			var test = CherryTile.Spawn();
			var scoreCells = GetScoreByHit(targetCells, dType, test);

			CherryTile.Despawn(test);

			return scoreCells;
		}

		//
		// Handler & msg.
		//

		[Handler]
		void Handler(Tile.Destroyed msg)
		{
			if (false == (msg.Tile is CherryTile))
			{
				return;
			}

			if (msg.StillAlive)
			{
				return;
			}

			// Collection uses DestroyCell rather than Cell.
			Collect(msg.DestroyCell, msg.OrderEntity);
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
			return Grid.GetTileCount<CherryTile>(true, options);
		}
	}
}
