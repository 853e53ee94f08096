/*
 * Collection goal for the buttons on button-box tiles, with the counting inherited from
 * CollectableObjective. Targets are picked at random among a box's unlocked footprint cells, one
 * per remaining button. The DestroyBegined handler collects on a final destruction: every
 * remaining button when the box is destroyed completely, otherwise one. The Destroyed handler
 * collects one button for a hit that leaves the box alive. Each collected button flies from an
 * offset chosen by the box's level.
 */
using System.Collections.Generic;
using static MT.AutoPlay;
using Melvezo;
using DG.Tweening;
using MT;
using UnityEngine;

namespace MT
{
	public class ButtonObjective : CollectableObjective
	{
		/// <summary>
		/// Scratch list of unlocked candidate cells, cleared once at the start of each
		/// GetObjectiveTargets call.
		/// </summary>
		private List<PointI> validCell = new();

		public ButtonObjective()
		{
		}

		protected override bool OnSetup(ObjectiveInfo info)
		{
			AddCollectSound("ButtonboxCount");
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

			validCell.Clear();

			foreach (var tile in EntitySystem.Enumerable<ButtonBoxTile>())
			{
				if (false == tile.IsKindOfIdleState())
				{
					continue;
				}

				// The remaining buttons decide how many targets a box gets, and its size gives the
				// cells scanned from its anchor cell.
				int count = tile.GetRemainButton();
				PointI size = tile.GetSize();

				// 타겟 타일
				for (int y = 0; y < size.y; ++y)
				{
					for (int x = 0; x < size.x; ++x)
					{
						PointI cell = new(tile.Cell.x + x, tile.Cell.y + y);
						if (false == Grid.IsLocked(cell))
							validCell.Add(cell);
					}
				}

				// 히트 대상 리스트(유효한 타일 중 하나)
				for (int i = 0; i < count; ++i)
				{
					// Each pick removes the chosen cell, so one cell is never listed twice. With
					// fewer free cells than buttons, fewer targets are added; for example, a 2x2
					// box with one locked cell and four remaining buttons yields three.
					if (0 < validCell.Count)
					{
						// The integer overload of Random.Range excludes its upper bound, so the
						// index is always valid.
						int index = Random.Range(0, validCell.Count);
						ObjectivePriorityList[depth].Add(validCell[index]);
						validCell.RemoveAt(index);
					}
				}
			}

			return ObjectivePriorityList;
		}

		public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
		{
			return GetScoreByHit(targetCells, dType, typeof(ButtonBoxTile));
		}

		//
		// Handler & msg.
		//

		[Handler]
		void Handler(Tile.DestroyBegined msg)
		{
			if (msg.StillAlive)
			{
				return;
			}

			if (false == (msg.Tile is ButtonBoxTile))
			{
				return;
			}
			ButtonBoxTile tile = msg.Tile as ButtonBoxTile;

			Vector2 viewAdjustOffset = tile.GetViewAdjustVector();
			Vector3 adjustOffset = new Vector3(viewAdjustOffset.x * 1.28f, viewAdjustOffset.y * -1.28f, 0);

			// Offsets are taken from the highest index down; with 3 remaining buttons they are
			// BUTTON_FLY_OFFSET[2], [1] and then [0].
			if (msg.DestroyedCompeletely)
			{
				int removeCount = tile.GetRemainButton();
				for (int i = 0; i < removeCount; i++)
				{
					Collect(msg.Cell, msg.OrderEntity, adjustOffset + ButtonBoxTile.BUTTON_FLY_OFFSET[removeCount - i - 1]);
				}
			}
			else
			{
				// A partial final destroy collects a single button, placed by the box's current
				// level.
				Collect(msg.Cell, msg.OrderEntity, adjustOffset + ButtonBoxTile.BUTTON_FLY_OFFSET[tile.Level]);
			}
		}

		[Handler]
		void Handler(Tile.Destroyed msg)
		{
			// Only hits that leave the box alive are handled here; final destruction goes through
			// the DestroyBegined handler.
			if (!msg.StillAlive)
			{
				return;
			}

			if (false == (msg.Tile is ButtonBoxTile))
			{
				return;
			}
			ButtonBoxTile tile = msg.Tile as ButtonBoxTile;

			Vector2 viewAdjustOffset = tile.GetViewAdjustVector();
			Vector3 adjustOffset = new Vector3(viewAdjustOffset.x * 1.28f, viewAdjustOffset.y * -1.28f, 0);

			Collect(msg.Cell, msg.OrderEntity, adjustOffset + ButtonBoxTile.BUTTON_FLY_OFFSET[tile.Level]);
		}

		//
		// Method.
		//
		protected override void GetDirectHitScore<T>(Dictionary<PointI, Score> scoreCells, List<PointI> cells, T test)
		{
			// Each target cell is treated as the top-left of a 2x2 footprint. A cell keeps the
			// first score found for it.
			int width = 2;
			int height = 2;

			foreach (var c in cells)
			{
				PointI cell;
				for (int x = 0; x < width; ++x)
				{
					for (int y = 0; y < height; ++y)
					{
						cell = new(c.x + x, c.y + y);
						var type = GetScoreType(test, cell);
						if (Score.None != type)
						{
							if (false == scoreCells.ContainsKey(cell))
								scoreCells.Add(cell, type);
						}
					}
				}
			}
		}

		protected override void UpdateObjective()
		{
			RemainCount = ObjectiveCount - CollectedCount;
			Progress = (float)CollectedCount / (float)ObjectiveCount;
		}

		protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
		{
			var tiles = Grid.GetTiles<ButtonBoxTile>(true, options);
			int result = 0;

			foreach (var t in tiles)
			{
				if (t is ButtonBoxTile button)
				{
					// The count is the sum of remaining buttons, not the number of boxes.
					result += button.GetRemainButton();
				}
			}

			return result;
		}
	}
}
