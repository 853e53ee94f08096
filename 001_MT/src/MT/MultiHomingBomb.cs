/*
 * Resolves a butterfly combo. Cell and the partner are marked as used, but only Cell is locked.
 * Both tiles are destroyed, with the partner pulled toward Cell. After half a second, a rotated
 * effect, sound, haptic and light mark the burst. The two rings around Cell are then destroyed
 * outward. Finally three butterflies are sent off at evenly spaced angles from a random start
 * angle.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using Object = UnityEngine.Object;

namespace MT
{
	public class MultiHomingBomb : Bomb, IResettableEntity<PointI, PointI>
	{
		/// <summary>
		/// RoundBomb's first and second outer rings without the centre: 8 cells, then 12. The
		/// centre does not need to be here because Cell is destroyed directly at the start.
		/// </summary>
		public static readonly PointI[][] SEQUENCE =
		{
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
			}
		};

		[Injection]
		Judge judge;

		PointI other;
		BombSpawner.SpawnAngledButterfly spawnAngledButterflyMsg = new BombSpawner.SpawnAngledButterfly(); 

		public MultiHomingBomb() : base()
		{
		}

		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();

			Cell = cell;
			other = otherCell;
			SetBoomSound("ButterflyCombo");

			Fsm.Setup(this, State.Execute);

			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);
			
			Lock(Cell);
		}

		protected override IEnumerator OnExecuting()
		{
			//폭탄-폭탄 교차폭발 대응 코드
			
			DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false);
			
			yield return WaitFor.GameSeconds(0.5f);
			
			// PlayOneShot can return null. The -90 degree turn around the x axis is applied only
			// when an effect instance comes back.
			var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_butterfly_butterfly_01", Coordinates.CellToWorld(Cell, 0f), 10f, 0, 1.2f, "2DRoot");
			if (fx != null)
				fx.Rotate(-90f, UnityEngine.Vector3.right);
			
			PlayBoomSound();
			TriggerBoomHaptic();

			NotifyBursted();

			new FlashTileLight().Setup(new FlashTileLight.Option
			{
				Position = Cell.ToVector2(),
				Color = new UnityEngine.Color(0.2f, 0.75f, 1f, 1f),
				Range = new RangeI(2, 5),
				LifeTime = 0.8f,
				Delay = 0.05f,
				Intensity = 0.9f
			});
			
			// The 1 is the last ring index of this two-ring table, the same pattern RoundBomb and
			// LargeRoundBomb follow.
			yield return DestroyTileSequential(SEQUENCE, 1, 1, Tile.DestroyAnimation.Fade, false, false, 0.05f, false, false);

			// 6.2831855 is 2π as a float, so the first butterfly gets a uniformly random heading
			// in radians.
			float angle = UnityEngine.Random.Range(0f, 6.2831855f);
			for (int i = 0; i < 3; ++i)
			{
				spawnAngledButterflyMsg.Dispatch(this, Cell, angle);
				// The step of 2.092301 rad, about 119.9 degrees, is just under 2π/3. Example: a
				// start of 0 gives 0, 2.09 and 4.18, three headings about a third of a turn apart.
				angle += 2.092301f;
			}
		}

		protected override void Despawn()
		{
			base.Despawn<MultiHomingBomb>(this);
		}
	}
}
