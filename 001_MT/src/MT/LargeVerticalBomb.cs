/*
 * Resolves a two-bomb combo into three vertical lines, mirroring LargeHorizontalBomb with its axes
 * swapped. The boom plays as soon as execution begins. Both tiles are destroyed and the 3x3 block
 * is locked. After half a second, the columns left of, through and right of Cell each fire a line
 * up and a line down.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using Object = UnityEngine.Object;

namespace MT
{
	public class LargeVerticalBomb : Bomb, IResettableEntity<PointI, PointI>
	{
		PointI other;
		BombSpawner.SpawnStraight spawnStraightMsg = new BombSpawner.SpawnStraight();

		public LargeVerticalBomb() : base()
		{
		}

		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();

			Cell = cell;
			other = otherCell;
			SetBoomSound("LineBombCombo");

			Fsm.Setup(this, State.Execute);

			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);
			
			Lock(Cell);
			Lock(other);

			// The boom plays before any waiting, so the feedback lines up with the start of the
			// combo.
			PlayBoomSound();
			TriggerBoomHaptic();
		}

		protected override IEnumerator OnExecuting()
		{
			DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false);
			
			for (int r = -1; r < 2; ++r)
			{
				for (int c = -1; c < 2; ++c)
				{
					// The whole 3x3 block around Cell is locked before the 0.5 s pause, covering
					// the neighbours from which the side columns start.
					Lock(Cell + new PointI(r, c));
				}
			}

			yield return WaitFor.GameSeconds(0.5f);

			NotifyBursted();
			
			// Each column fires both directions from the same starting cell: NextLeft, then Cell
			// itself, then NextRight. That gives six lines in three columns.
			spawnStraightMsg.Dispatch(this, Cell.NextLeft, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextLeft, PointI.Bottom, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell, PointI.Bottom, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRight, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRight, PointI.Bottom, DeployOrderAtStart);
			
			yield return WaitFor.GameSeconds(0.5f);
		}
		
		protected override void Despawn()
		{
			base.Despawn<LargeVerticalBomb>(this);
		}
	}
}
