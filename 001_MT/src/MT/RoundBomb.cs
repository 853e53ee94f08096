/*
 * Executes a single round bomb. Cell is marked as used and the SEQUENCE rings are locked. After
 * the Wait on Cell, a light flash and the ring-by-ring destruction run. The effect, sound and
 * haptic follow. If the bomb tile at Cell still has a positive level, its sprite is refreshed and
 * its timer is started again. Subclasses change only the effect name and size, through a virtual
 * Setup that runs before execution.
 */
using System.Collections;
using DG.Tweening;
using Melvezo;
using MT.Model;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MT
{
	public class RoundBomb : Bomb, IResettableEntity<PointI>
	{
		/// <summary>
		/// Offsets from Cell in four rings destroyed in order: the centre, then 8, 12 and 16 cells,
		/// 37 cells in all.
		/// </summary>
		public static readonly PointI[][] SEQUENCE =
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
			}
		};

		/// <summary>
		/// Read only when the blast ends. A subclass Setup must override these after calling
		/// base.Setup, which writes the defaults.
		/// </summary>
		protected string BombEffect {get; set;}
		protected float BombEffectSize {get; set;}
		
		public RoundBomb() : base()
		{
		}

		public virtual void Setup(PointI cell)
		{
			BeginSetup();

			Cell = cell;

			SetBoomSound("BombExplosion");

			BombEffect = "FX/Prefab/Fx_bomb_02";
			BombEffectSize = 2f;
			
			Fsm.Setup(this, State.Execute);
		
			EndSetup();
		}
		
		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			
			LockSequenceCells(SEQUENCE, 2);
		}

		protected override IEnumerator OnExecuting()
		{
			// Taken before the blast because the sequence destroys Cell itself. The reference is
			// then used afterward to check whether the bomb still has levels left.
			BombTile bombTile = Grid.GetTile(Cell, false) as BombTile;

			yield return Wait(Cell);
			
			new FlashTileLight().Setup(new FlashTileLight.Option
			{
				Position = Cell.ToVector2(),
				Color = new Color(1f, 0.75f, 0.2f, 1f),
				Range = new RangeI(3, 5),
				LifeTime = 1f,
				Delay = 0.05f,
				Intensity = 1.9f
			});
			
			// The 3 matches the last ring index of the four-ring table.
			yield return DestroyTileSequential(SEQUENCE, 3, 1, Tile.DestroyAnimation.Fade, false, true, 0.05f, false, false);
			
			FXPlayer.PlayOneShot(BombEffect, Coordinates.CellToWorld(Cell, 0f), 1.5f, 0f, BombEffectSize, "2DRoot");
		
			NotifyBursted();

			PlayBoomSound();
			TriggerBoomHaptic();

			// A level of 0 or a missing tile ends the bomb here. Any positive level re-arms the
			// same tile with the round-bomb timer.
			if (bombTile != null && 0 < bombTile.Level)
			{
				bombTile.UpdateSprite();

				bombTile.TriggerTimerBomb(StageOptions.RoundBombWaitTime);
			}
			
			// The extra 0.3 s is spent only when a bomb tile still occupies Cell after the blast.
			if (Grid.GetTile(Cell, false) is BombTile)
			{
				yield return WaitFor.GameSeconds(0.3f);
			}
		}

		protected override void Despawn()
		{
			base.Despawn<RoundBomb>(this);
		}
	}
}
