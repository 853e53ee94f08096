/*
 * A blast that clears rings of cells around Cell. OnBeforeExecute locks the first rings of
 * SEQUENCE. After waiting on Cell, OnExecuting flashes a light, destroys rings in sequence, then
 * plays the hammer effect and sends the burst notice, sound and haptic.
 */
using System.Collections;
using UnityEngine;
using Melvezo;


namespace MT
{
	public class HammerBomb : Bomb,
		IResettableEntity<PointI>
	{
		/// <summary>
		/// Its values match the first four rings of DoubleRoundBomb's table: the center, the eight
		/// neighbours, then the outlines at distance 2 and 3.
		/// </summary>
		public static readonly PointI[][] SEQUENCE = {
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
		};

		public HammerBomb() : base()
		{
		}
		public virtual void Setup(PointI cell)
		{
			BeginSetup();
			Cell = cell;
			SetBoomSound("BombExplosion");
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			LockSequenceCells(SEQUENCE, 2);
		}
		protected override IEnumerator OnExecuting()
		{
			yield return Wait(Cell);

			new FlashTileLight().Setup(new FlashTileLight.Option() {
				Position = (Cell).ToVector2(),
				Color = new Color(1.0f, 0.75f, 0.2f, 1.0f), Range = new RangeI(3, 5), LifeTime = 1.0f, Delay = 0.05f, Intensity = 1.9f});
			yield return DestroyTileSequential(SEQUENCE, 3, 0, Tile.DestroyAnimation.Fade, false, true, 0.05f, false, true);

			FXPlayer.PlayOneShot("FX/Prefab/Fx_hammer_active", Coordinates.CellToWorld(Cell, 0f), 1.5f, 0f, 2f, "2DRoot");
			NotifyBursted();
			PlayBoomSound();
			TriggerBoomHaptic();
			// When a BombTile is still at Cell after the blast, the coroutine lingers 0.3 s before
			// finishing.
			if (Grid.GetTile(Cell) is BombTile)
				yield return WaitFor.GameSeconds(0.3f);
		}

		protected override void Despawn()
		{
			Despawn(this);
		}
	}
}
