/*
 * Merges two round bombs. The tile at other is destroyed with a focus animation toward Cell, the
 * bomb at Cell gains a level, and then rings from SEQUENCE around Cell are destroyed. When both
 * tiles were level 2, one more ring is locked and destroyed and the larger Fx_bomb_04 effect
 * plays. Finally the bomb tile is armed as a timer bomb.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Model;


namespace MT
{
	public class DoubleRoundBomb : Bomb,
		IResettableEntity<PointI, PointI>
	{
		/// <summary>
		/// Ring index 0 is the center, ring 1 is the eight neighbours, and ring 2 is the distance-2
		/// square without its corners. Later rings trace a rounded outline, such as (2,-2) in ring
		/// 3.
		/// </summary>
		private static readonly PointI[][] SEQUENCE = {
			new[] { new PointI(0, 0) },
			new[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left, new PointI(-1, -1), new PointI(1, -1), new PointI(1, 1), new PointI(-1, 1), },
			new[] { new PointI(-1, -2), new PointI(0, -2), new PointI(1, -2), 
					new PointI(2, -1), new PointI(2, 0), new PointI(2, 1), 
					new PointI(1, 2), new PointI(0, 2), new PointI(-1, 2), 
					new PointI(-2, 1), new PointI(-2, 0), new PointI(-2, -1) },
			new[] { new PointI(-1, -3), new PointI(0, -3), new PointI(1, -3), 
					new PointI(2, -2), new PointI(3, -1), new PointI(3, 0), new PointI(3, 1), 
					new PointI(2, 2), new PointI(1, 3), new PointI(0, 3), new PointI(-1, 3), 
					new PointI(-2, 2), new PointI(-3, 1), new PointI(-3, 0), new PointI(-3, -1), 
					new PointI(-2, -2) },
			new[] { new PointI(-1, -4), new PointI(0, -4), new PointI(1, -4), 
					new PointI(2, -3), new PointI(3, -2), new PointI(4, -1), new PointI(4, 0), new PointI(4, 1), 
					new PointI(3, 2), new PointI(2, 3), new PointI(1, 4), new PointI(0, 4), new PointI(-1, 4), 
					new PointI(-2, 3), new PointI(-3, 2), new PointI(-4, 1), new PointI(-4, 0), new PointI(-4, -1), 
					new PointI(-3, -2), new PointI(-2, -3) },
		};

		private PointI other;
		/// <summary>
		/// OnExecuting uses both tiles directly, so both cells are expected to hold a BombTile when
		/// it runs.
		/// </summary>
		private BombTile bombTile, otherTile;
		private bool powerMaxBomb;

		public DoubleRoundBomb() : base()
		{
		}
		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			bombTile = Grid.GetTile(Cell) as BombTile;
			otherTile = Grid.GetTile(other) as BombTile;
			powerMaxBomb = false;
			SetBoomSound("BombBombCombo");
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);
			if(bombTile != null && otherTile != null && bombTile.Level == 2 && otherTile.Level == 2)
				powerMaxBomb = true;
			// Lock and destroy counts each grow by one in the power-max case: 2/3 normally, 3/4
			// when both bombs are level 2.
			LockSequenceCells(SEQUENCE, 2 + (powerMaxBomb ? 1 : 0));
		}
		protected override IEnumerator OnExecuting()
		{
			otherTile.AdjustsortingOrder(1);
			bombTile.AddLevel(1);
			bombTile.UpdateLastBursted();
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false, true);
			yield return WaitFor.GameSeconds(0.3f);

			FXPlayer.PlayOneShot("FX/Prefab/Fx_bomb_change", Coordinates.CellToWorld(Cell, 0f), 1.5f, 0f, 1f, "2DRoot");
			bombTile.UpdateSprite();
			SoundModule.PlaySound("BonusCreate");
			HapticModule.TriggerHaptic(HapticType.DeployBomb);
			bombTile.Animator.PlayPopIn();
			yield return WaitFor.GameSeconds(0.4f);
			bombTile.Animator.PlayBombOut();

			yield return WaitFor.GameSeconds(0.2f);

			new FlashTileLight().Setup(new FlashTileLight.Option() {
				Position = (Cell).ToVector2(),
				Color = new Color(1.0f, 0.75f, 0.2f, 1.0f), Range = new RangeI(3, 5), LifeTime = 1.0f, Delay = 0.05f, Intensity = 0.9f});
			PlayBoomSound(1.0f, 0.2f);
			TriggerBoomHaptic(0.2f);
			yield return DestroyTileSequential(SEQUENCE, 3 + (powerMaxBomb ? 1 : 0), 1, Tile.DestroyAnimation.Fade, false, true, 0.05f, false, false);

			string fx = (powerMaxBomb == true) ? "FX/Prefab/Fx_bomb_04" : "FX/Prefab/Fx_bomb_02";
			FXPlayer.PlayOneShot(fx, Coordinates.CellToWorld(Cell, 0f), 1.5f, 0f, 2f, "2DRoot");
			bombTile.UpdateSprite();
			// After the blast the merged bomb stays on Cell and is armed with the stage's
			// round-round combo wait time.
			bombTile.TriggerTimerBomb(StageOptions.RoundRoundComboWaitTime);
			NotifyBursted();
		}

		protected override void Despawn()
		{
			Despawn(this);
		}
	}
}
