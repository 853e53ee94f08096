/*
 * Clears its own cell, then dispatches two SpawnStraight messages from Cell, one leftward and one
 * rightward, both using DeployOrderAtStart. It then waits 0.5 s before finishing.
 */
using System.Collections;
using UnityEngine;
using Melvezo;


namespace MT
{
	public class HorizontalBomb : Bomb,
		IResettableEntity<PointI>
	{
		private BombSpawner.SpawnStraight spawnStraightMsg = new BombSpawner.SpawnStraight();

		public HorizontalBomb() : base()
		{
		}
		public void Setup(PointI cell)
		{
			BeginSetup();
			Cell = cell;
			SetBoomSound("RocketExplosion");
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			Lock(Cell);
		}
		protected override IEnumerator OnExecuting()
		{
			yield return Wait(Cell);

			// A bomb tile at Cell gets the Bomb destroy animation and half a second before the
			// messages go out; any other tile fades immediately.
			if (Grid.GetTile(Cell) is BombTile)
			{
  				DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);
				yield return WaitFor.GameSeconds(0.5f);
			}
			else
				DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
			NotifyBursted();
			PlayBoomSound();
			TriggerBoomHaptic();

			spawnStraightMsg.Dispatch(this, Cell, PointI.Left, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell, PointI.Right, DeployOrderAtStart);
			PullNearTile(Cell, Cell, PointI.Left);
			yield return WaitFor.GameSeconds(0.5f);
		}

		protected override void Despawn()
		{
			Despawn(this);
		}
	}
}
