/*
 * Keeps a live count of colour tiles and bomb tiles inside the grid's active area, and answers
 * which colours are most common or present. Setup and usable-colour changes rebuild one item per
 * usable colour. Each item is shared by a dictionary for lookup and by a list kept sorted by
 * descending count, and a full Recalculate then scans the active area. Tile messages adjust counts
 * through ModifyTileCount, and each change dispatches a reused message unless a recalculation is
 * running. A recalculation instead ends with one Recalculated message. The pick methods read these
 * counts and fall back to stage-wide choices when no counted colour qualifies.
 */
using System.Collections.Generic;
using UnityEngine;

using Melvezo;

namespace MT
{
	public class TileCounter : ResettableEntity
	{
		/// <summary>
		/// The dictionary and the list hold the same ColorCountItem objects, so a count written
		/// through one is seen through the other.
		/// </summary>
		private EnumDictionary<TileColor, ColorCountItem> colorCountDic = new EnumDictionary<TileColor, ColorCountItem>();

		private List<ColorCountItem> colorCountList = new List<ColorCountItem>();

		/// <summary>
		/// Reused result buffers for GetMostColors and GetExistsColors. The returned list is
		/// overwritten by the next call, so a caller that needs it later must copy it.
		/// </summary>
		private List<TileColor> tempMostList = new List<TileColor>();

		private List<TileColor> tempRandomList = new List<TileColor>();

		private Recalculated recalculatedMsg = new Recalculated();
		
		private ColorCountChanged colorCountChangedMsg = new ColorCountChanged();
		
		private BombCountChanged bombCountChangedMsg = new BombCountChanged();
		
		[Injection]
		private StageData stageData;
		[Injection]
		private Grid grid;

		public int BombCount { get; private set; }

		/// <summary>
		/// Returns 0 for a colour that has no item, whereas GetCount indexes the dictionary
		/// directly.
		/// </summary>
		public int this[TileColor tileColor]
		{
			get
			{
				if (colorCountDic.ContainsKey(tileColor))
				{
					return colorCountDic[tileColor].Count;
				}
				return 0;
			}
		}

		protected override bool OnSetup()
		{
			InitCounter();
			Recalculate();
			return true;
		}

		protected override void OnCleanup()
		{
			colorCountDic.Clear();
			colorCountList.Clear();
		}

		[Melvezo.Handler]
		private void Handler(Grid.ActiveAreaChanged msg)
		{
			Recalculate();
		}

		[Melvezo.Handler]
		private void Handler(Tile.Deployed msg)
		{
			if (grid.IsInsideActiveArea(msg.Tile.Cell))
			{
				ModifyTileCount(msg.Tile, 1);
			}
		}

		[Melvezo.Handler]
		private void Handler(Tile.BeginDrop msg)
		{
			// Only a drop that crosses the active-area border changes counts: from an outside cell
			// to an inside one adds 1, the reverse subtracts 1, and moves that stay inside or stay
			// outside change nothing.
			bool flag = grid.IsInsideActiveArea(msg.FromCell);
			bool flag2 = grid.IsInsideActiveArea(msg.Cell);
			if (!flag && flag2)
			{
				ModifyTileCount(msg.Tile, 1);
			}
			if (flag && !flag2)
			{
				ModifyTileCount(msg.Tile, -1);
			}
		}

		[Handler]
		private void Handler(Tile.Destroyed msg)
		{
			if (grid.IsInsideActiveArea(msg.Tile.Cell))
			{
				ModifyTileCount(msg.Tile, -1);
			}
		}

		[Handler]
		private void Handler(Tile.Exiled msg)
		{
			if (grid.IsInsideActiveArea(msg.Tile.Cell))
			{
				ModifyTileCount(msg.Tile, -1);
			}
		}

		[Handler]
		private void Handler(Tile.Isolated msg)
		{
			if (grid.IsInsideActiveArea(msg.Tile.Cell))
			{
				ModifyTileCount(msg.Tile, -1);
			}
		}

		[Handler]
		private void Handler(StageData.UsableColorChanged msg)
		{
			InitCounter();
			Recalculate();
		}

		public TileColor GetColor(int index)
		{
			return colorCountList[index].Color;
		}

		public int GetCount(TileColor color)
		{
			return colorCountDic[color].Count;
		}

		public TileColor PickMostColor(HashSet<TileColor> ignoreColors)
		{
			// Ties at the top count are broken at random. If every counted colour is ignored or
			// zero, any present colour is picked instead.
			List<TileColor> mostColors = GetMostColors(ignoreColors);
			if (mostColors.Count == 0)
			{
				return PickRandomColor(ignoreColors);
			}
			int index = Random.Range(0, mostColors.Count);
			return mostColors[index];
		}
			
		public TileColor PickMostColorByColorOrder(HashSet<TileColor> ignoreColors)
		{
			List<TileColor> mostColors = GetMostColors(ignoreColors);
			if (mostColors.Count == 0)
			{
				return PickColorByColorOrder(ignoreColors);
			}
			return mostColors[0];
		}
			
		public List<TileColor> GetMostColors(HashSet<TileColor> ignoreColors)
		{
			tempMostList.Clear();
			int num = 0;
			// Walks colorCountList in descending count order and skips ignored and zero colours;
			// the first kept colour sets num. Example: counts 5, 5, 3 return the two colours with
			// 5 and stop at the 3.
			for (int i = 0; i < stageData.UsableColorCount; i++)
			{
				TileColor color = GetColor(i);
				if (ignoreColors != null && ignoreColors.Contains(color))
				{
					continue;
				}
				int count = GetCount(color);
				if (count == 0)
				{
					continue;
				}
				// The list is sorted, so everything after a lower count is lower too and the scan
				// can stop.
				if (tempMostList.Count > 0 && count < num)
				{
					break;
				}
				tempMostList.Add(color);
				num = GetCount(color);
			}
			return tempMostList;
		}

		public TileColor PickRandomColor(HashSet<TileColor> ignoreColors)
		{
			List<TileColor> existsColors = GetExistsColors(ignoreColors);
			if (existsColors.Count == 0)
			{
				// With a non-empty ignore set, the search is retried with none. That null call
				// ends at worst in the stage-wide random pick, so the recursion goes one level
				// deep.
				if (ignoreColors == null  ||  ignoreColors.Count == 0)
				{
					Debug.LogWarning("선택 가능한 색상 없음 -> 랜덤 지정");
					return stageData.RandomPickUsableTileColor();
				}
				else
				{
					return PickRandomColor(null);
				}
			}
			int index = Random.Range(0, existsColors.Count);
			return existsColors[index];
		}

		public TileColor PickColorByColorOrder(HashSet<TileColor> ignoreColors)
		{
			List<TileColor> existsColors = GetExistsColors(ignoreColors);
			if (existsColors.Count == 0)
			{
				if (ignoreColors == null || ignoreColors.Count == 0)
				{
					Debug.LogWarning("선택 가능한 색상 없음 -> 기본 색상중 첫번째");
					return stageData.PickUsableTileColorByColorOrder();
				}
				else
				{
					return PickColorByColorOrder(null);
				}
			}
			return existsColors[0];
		}

		public List<TileColor> GetExistsColors(HashSet<TileColor> ignoreColors)
		{
			tempRandomList.Clear();
			foreach (TileColor color in stageData.UsableColors)
			{
				if (ignoreColors != null && ignoreColors.Contains(color))
				{
					continue;
				}
				int count = GetCount(color);
				if (count == 0)
				{
					continue;
				}
				tempRandomList.Add(color);
			}
			return tempRandomList;
		}

		private void AddColorCountItem(TileColor tileColor)
		{
			ColorCountItem colorCountItem = new ColorCountItem
			{
				Color = tileColor
			};
			colorCountDic.Add(tileColor, colorCountItem);
			colorCountList.Add(colorCountItem);
		}

		private void ModifyTileCount(Tile tile, int delta)
		{
			// An overlay tile is counted as the tile it contains. A null tile, such as an empty
			// cell met by Recalculate, matches no cast and changes nothing.
			ContainableOverlayTile containableOverlayTile = tile as ContainableOverlayTile;
			if (containableOverlayTile != null)
			{
				tile = containableOverlayTile.GetContainTile(true);
			}
			ColorTile colorTile = tile as ColorTile;
			if (colorTile != null)
			{
				ModifyColorCount(colorTile.TileColor, delta);
				return;
			}
			BombTile bombTile = tile as BombTile;
			if (bombTile != null)
			{
				ModifyBombCount(delta);
			}
		}

		private void ModifyColorCount(TileColor color, int delta)
		{
			colorCountChangedMsg.Color = color;
			colorCountChangedMsg.PrevCount = colorCountDic[color].Count;
			// Counts never go below zero: a count of 0 with delta -1 stays 0. The whole list is
			// re-sorted after every change so that GetMostColors can rely on descending order.
			colorCountDic[color].Count = Mathf.Max(colorCountDic[color].Count + delta, 0);
			colorCountList.Sort(delegate(ColorCountItem itemA, ColorCountItem itemB)
			{
				// 비교 순서 반대.
				return -itemA.Count.CompareTo(itemB.Count);
			});
			colorCountChangedMsg.Count = colorCountDic[color].Count;
			if (!isRecalculating)
			{
				colorCountChangedMsg.Dispatch();
			}
		}

		private void ModifyBombCount(int delta)
		{
			bombCountChangedMsg.PrevBombCount = BombCount;
			BombCount += delta;
			bombCountChangedMsg.BombCount = BombCount;
			if (!isRecalculating)
			{
				bombCountChangedMsg.Dispatch();
			}
		}

		/// <summary>
		/// True only while Recalculate scans; it mutes the per-tile change messages.
		/// </summary>
		private bool isRecalculating;
			
		private void Recalculate()
		{
			isRecalculating = true;
			foreach (ColorCountItem colorCountItem in colorCountList)
			{
				colorCountItem.Count = 0;
			}
			BombCount = 0;
			// Scans columns Left to Right-1 and rows Top to Bottom-1 of the active area, adding
			// each cell's tile once.
			for (int i = grid.ActiveArea.Left; i < grid.ActiveArea.Right; i++)
			{
				for (int j = grid.ActiveArea.Top; j < grid.ActiveArea.Bottom; j++)
				{
					var pos = new Melvezo.PointI(i, j);
					Tile tile = grid.GetTile(pos);
					ModifyTileCount(tile, 1);
				}
			}
			isRecalculating = false;
			recalculatedMsg.Dispatch();
		}

		private void InitCounter()
		{
			colorCountDic.Clear();
			colorCountList.Clear();
			// Item colours are the enum values with integers 0 up to UsableColorCount - 1.
			for (int i = 0; i < stageData.UsableColorCount; i++)
			{
				TileColor tileColor = i.IntToEnum32<TileColor>();
				AddColorCountItem(tileColor);
			}
		}

		public class ColorCountItem
		{
			public TileColor Color;
			public int Count;
		}

		public class Recalculated : MessageBase {}

		public class ColorCountChanged : MessageBase
		{
			public TileColor Color;
			public int PrevCount;
			public int Count;
		}

		public class BombCountChanged : MessageBase
		{
			public int PrevBombCount;
			public int BombCount;
		}
	}
}
