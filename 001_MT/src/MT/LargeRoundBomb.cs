/*
 * Resolves a two-bomb combo into a wide round blast. Both cells are marked as used, and the cells
 * of the SEQUENCE rings around Cell are locked up front. Cell fades and the partner is pulled
 * toward it. After 0.1 s the rings are destroyed outward by DestroyTileSequential. The blast uses
 * one more ring than RoundBomb.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;

namespace MT
{
	public class LargeRoundBomb : Bomb, IResettableEntity<PointI, PointI>
	{
		/// <summary>
		/// Offsets from Cell, grouped into five rings destroyed in order: the centre, then 8, 12,
		/// 16 and 20 cells. Each ring lies roughly one step further out than the previous one.
		/// </summary>
		static readonly PointI[][] SEQUENCE =
		{
			new[] {new PointI(0, 0)},
			new[]
			{
				PointI.Top, PointI.Right, PointI.Bottom, PointI.Left,
				new PointI(-1, -1), new PointI(1, -1), new PointI(1, 1), new PointI(-1, 1)
			},
			new[]
			{
				new PointI(-1, -2), new PointI(0, -2), new PointI(1, -2),
				new PointI(2, -1), new PointI(2, 0), new PointI(2, 1),
				new PointI(1, 2), new PointI(0, 2), new PointI(-1, 2),
				new PointI(-2, 1), new PointI(-2, 0), new PointI(-2, -1)
			},
			new[]
			{
				new PointI(-1, -3), new PointI(0, -3), new PointI(1, -3),
				new PointI(2, -2), new PointI(3, -1), new PointI(3, 0), new PointI(3, 1),
				new PointI(2, 2), new PointI(1, 3), new PointI(0, 3), new PointI(-1, 3),
				new PointI(-2, 2), new PointI(-3, 1), new PointI(-3, 0), new PointI(-3, -1),
				new PointI(-2, -2)
			},
			new[]
			{
				new PointI(-1, -4), new PointI(0, -4), new PointI(1, -4),
				new PointI(2, -3), new PointI(3, -2), new PointI(4, -1),
				new PointI(4, 0), new PointI(4, 1), new PointI(3, 2),
				new PointI(2, 3), new PointI(1, 4), new PointI(0, 4),
				new PointI(-1, 4), new PointI(-2, 3), new PointI(-3, 2),
				new PointI(-4, 1), new PointI(-4, 0), new PointI(-4, -1),
				new PointI(-3, -2), new PointI(-2, -3)
			}
		};

		PointI other;

		public LargeRoundBomb() : base()
		{
		}

		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();

			Cell = cell;
			other = otherCell;
			
			Fsm.Setup(this, State.Execute);

			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);
			
			// The same lock argument that RoundBomb passes for its own four-ring table.
			LockSequenceCells(SEQUENCE, 2);
		}

		protected override IEnumerator OnExecuting()
		{
			DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
			// The partner tile is destroyed with a Focus animation aimed at Cell, while Cell
			// itself only fades.
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false);
			
			yield return WaitFor.GameSeconds(0.1f);

			// The 4 here matches the last ring index of this five-ring table. RoundBomb passes 3
			// for four rings and MultiHomingBomb passes 1 for two, so the pattern holds in all
			// three. 0.05f appears as the step value in each of these callers.
			yield return DestroyTileSequential(SEQUENCE, 4, 1, Tile.DestroyAnimation.Fade, false, true, 0.05f, false, false);
		}

		protected override void Despawn()
		{
			base.Despawn<LargeRoundBomb>(this);
		}
	}
}
