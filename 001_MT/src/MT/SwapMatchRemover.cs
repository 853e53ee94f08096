/*
 * Rearranges color tiles by swapping. For each cell it records the colors that cell may hold,
 * taken from GetUsableColorsTemp and narrowed by RemoveNearColor, and it keeps a reverse map from
 * each color to the cells that accept it. OnRemove builds both maps for the whole grid. Then, for
 * each matchable color tile, it finds another cell that accepts this tile's color and whose own
 * tile color this cell accepts, swaps the two and rebuilds their entries. A tile with no such
 * partner goes to failList.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Dest.Math;
using Melvezo;

namespace MT
{
public class SwapMatchRemover : MatchRemover
{
	Melvezo.EnumDictionary<TileColor, System.Collections.Generic.List<PointI>> colorToCells = new EnumDictionary<TileColor, System.Collections.Generic.List<PointI>>();
	Dictionary<PointI, System.Collections.Generic.List<TileColor>> cellToColors = new Dictionary<PointI, System.Collections.Generic.List<TileColor>>();


	protected override void OnRemove()
	{
		colorToCells.Clear();
		cellToColors.Clear();

		for(int x = 0;x < Grid.Size.x;x++)
		{
			for(int y = 0;y < Grid.Size.y;y++)
			{
				// Columns run left to right, and within a column y runs from Size.y-1 down to 0.
				var cell = new PointI(x, Grid.Size.y - 1 - y);
				UpdateCell(cell);
			}
		}

		for(int x = 0;x < Grid.Size.x;x++)
		{
			for(int y = 0;y < Grid.Size.y;y++)
			{
				var cell = new PointI(x, Grid.Size.y - 1 - y);
				var tile = Grid.GetTile(cell, false) as ColorTile;
				if(tile == null)
					continue;

				if(!IsMatchable(cell))
					continue;

				var ableCells = colorToCells[tile.TileColor];
				// FindIndex takes the first hit, so shuffling first makes the partner random among
				// the qualifying cells.
				Dest.Math.Util.Shuffle(ableCells);

				var ableColors = cellToColors[cell];
				int swapIdx = ableCells.FindIndex((ableCell) =>
				{
					if(ableCell == cell)
						return false;

					var a = Grid.GetTile(ableCell, false) as ColorTile;
					if(a == null)
						return false;

					return ableColors.Contains(a.TileColor);
				});

				if(swapIdx == -1)
					failList.Add(cell);
				else
				{
					var ableCell = ableCells[swapIdx];
					Grid.Swap(cell, ableCell);

					UpdateCell(cell);
					UpdateCell(ableCell);
				}
			}
		}
	}

	void UpdateCell(PointI cell)
	{
		if(cellToColors.ContainsKey(cell))
			cellToColors[cell].Clear();
		else
			cellToColors.Add(cell, new List<TileColor>());

		foreach (var pair in colorToCells)
		{
			pair.Value.Remove(cell);
		}

		var tileColors = GetUsableColorsTemp();
		RemoveNearColor(cell, tileColors);

		// AddRange copies the colors, so the map keeps no reference to the list
		// GetUsableColorsTemp returned.
		cellToColors[cell].AddRange(tileColors);

		foreach (var color in tileColors)
		{
			if (!colorToCells.ContainsKey(color))
				colorToCells.Add(color, new List<PointI>());
			colorToCells[color].Add(cell);
		}
	}
}
}
