/*
 * Resolves the combo of two line bombs into a cross-shaped blast around Cell. Both cells are first
 * marked as used and locked. The partner tile is then destroyed toward Cell, and the 3x3 block is
 * locked. Six horizontal lines fire, the surrounding ring fades, and six vertical lines fire, with
 * fixed game-time waits between these steps. If either bomb had a level above 1, the tile at Cell
 * is turned into a round bomb and its timer is started at the end.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using MT.Model;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MT
{
	public class LargeCrossBomb : Bomb, IResettableEntity<PointI, PointI>
	{
		PointI other;
		BombSpawner.SpawnStraight spawnStraightMsg = new BombSpawner.SpawnStraight();

		public LargeCrossBomb() : base()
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
		}

		protected override IEnumerator OnExecuting()
		{
			// 콤보시에 큰 상하, 좌우 콤보 조합이 해당
			
			BombTile bombTile = Grid.GetTile(Cell, false) as BombTile;
			BombTile otherTile = Grid.GetTile(other, false) as BombTile;
			// Example: if the tile at Cell has level 1 and the partner has level 3, this is true.
			// The extra levels are carried into a round bomb at Cell instead of being lost.
			bool bombRemain = (bombTile != null && 1 < bombTile.Level) || (otherTile != null && 1 < otherTile.Level);
			
			// The partner is forced down to level 1 before it is destroyed, so that its surplus
			// levels are only carried over through bombRemain.
			if (otherTile != null)
				otherTile.SetLevel(1);
			
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false, true);
			
			yield return WaitFor.GameSeconds(0.3f);
			
			if (bombRemain && bombTile != null)
			{
				// A tile that is already round keeps its type and level. Only a different bomb
				// type is converted and gains one level.
				if (bombTile.BombType != BombType.Round)
				{
					bombTile.UpdateBombType(BombType.Round);
					bombTile.AddLevel(1);
				}
			}

			DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);
			
			// Locks the full 3x3 block around Cell, centre included, before the line spawns. This
			// keeps those cells out of other activity while the waves run.
			for (int r = -1; r < 2; ++r)
			{
				for (int c = -1; c < 2; ++c)
				{
					Lock(Cell + new PointI(r, c));
				}
			}
			
			yield return WaitFor.GameSeconds(0.2f);
			
			PlayBoomSound();
			TriggerBoomHaptic();
			
			// First wave, at 0.5 s of game time: the three left-hand neighbours fire left and the
			// three right-hand neighbours fire right, giving three horizontal lines.
			spawnStraightMsg.Dispatch(this, Cell.NextLT, PointI.Left, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRT, PointI.Right, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextLeft, PointI.Left, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRight, PointI.Right, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextLB, PointI.Left, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRB, PointI.Right, DeployOrderAtStart);
			
			yield return WaitFor.GameSeconds(0.08f);

			// The waits before this point add up to 0.58 s. The surviving bomb tile's sprite and
			// effects are refreshed only after the first wave has gone out.
			if (bombRemain && bombTile != null)
			{
				bombTile.UpdateSprite();
				bombTile.CheckFx();
			}
			
			for (int r = -1; r < 2; ++r)
			{
				for (int c = -1; c < 2; ++c)
				{
					// The centre is skipped because Cell was already destroyed with the Bomb
					// animation above. Only the eight neighbours fade.
					if (r == 0 && c == 0)
						continue;
					DestroyTile(Cell + new PointI(r, c), Tile.DestroyAnimation.Fade, false, false);
				}
			}
			
			yield return WaitFor.GameSeconds(0.42f);
			
			TriggerBoomHaptic();
			
			// Second wave, at 1.0 s: the left and right corner cells and the centre top and bottom
			// neighbours fire up or down, giving three vertical lines.
			spawnStraightMsg.Dispatch(this, Cell.NextLT, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextLB, PointI.Bottom, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextTop, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextBottom, PointI.Bottom, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRT, PointI.Top, DeployOrderAtStart);
			spawnStraightMsg.Dispatch(this, Cell.NextRB, PointI.Bottom, DeployOrderAtStart);

			if (bombRemain && bombTile != null)
			{
				// The retained round bomb gets the combo wait time, not the plain round-bomb wait
				// time that RoundBomb uses.
				bombTile.TriggerTimerBomb(StageOptions.RoundRocketComboWaitTime);
			}

			
			yield return WaitFor.GameSeconds(0.5f);
		}

		protected override void Despawn()
		{
			base.Despawn<LargeCrossBomb>(this);
		}
	}
}
