/*
 * Rerolls the color of every matchable color tile on the grid. Each tile gets a color from the
 * stage's usable colors, minus the ones RemoveNearColor strikes out. Cells with no color left are
 * added to failList.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
	/// <summary>
	/// 미리 있던 매칭 타일에 대해 다른 TileColor로 변경합니다.
	/// </summary>
	public class ReplaceMatchRemover : MatchRemover
	{
		public ReplaceMatchRemover()
		{
		}

		protected override void OnRemove()
		{
			var envColors = new List<TileColor>();

			for(int i = 0; i < Grid.Size.x; ++i)
			{
				for(int j = 0; j < Grid.Size.y; ++j)
				{
					// Columns run left to right, and within each column y runs from the largest
					// index down; with a height of 9, j = 0 checks y = 8.
					PointI cell = new PointI(i, (Grid.Size.y - 1) - j);
					var colorTile = Grid.GetTile<ColorTile>(cell, false);
					if(colorTile == null)
						continue;

					if(!IsMatchable(cell))
						continue;

					envColors.Clear();
					envColors.AddRange(StageData.UsableColors);

					RemoveNearColor(cell, envColors);

					if(envColors.Count == 0)
					{
                        failList.Add(cell);
					}
					else
					{
                        // Remove
                        colorTile.Exile(this, Tile.DestroyAnimation.None);

                        // Random.Range with int bounds excludes the max, so with 3 colors left the
                        // index is 0, 1 or 2.
                        var cloneTile = ColorTile.Spawn(envColors[Random.Range(0, envColors.Count)]);
                        cloneTile.Deploy(cell);
					}
				}
			}
		}
	}
}
