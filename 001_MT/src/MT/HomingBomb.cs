/*
 * Destroys its own cell, then the four orthogonal neighbours, then the diamond ring at distance 2,
 * and finally dispatches a SpawnButterfly message from Cell. A pooled airplane effect is placed at
 * Cell. Each of its four fire children is shown only toward a neighbour that stageData does not
 * report as blocked. The effect is hidden again 0.5 s after the message.
 */
using System.Collections;
using UnityEngine;
using Melvezo;


namespace MT
{
	public class HomingBomb : Bomb,
		IResettableEntity<PointI>
	{
		/// <summary>
		/// Ring 0 must stay in the order Top, Right, Bottom, Left, because UpdateFXDirections pairs
		/// indices 0 to 3 with the up, right, down and left children.
		/// </summary>
		public static readonly PointI[][] SEQUENCE = {
			new[] { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left, },
			new[] { new PointI(0, -2), new PointI(1, -1), new PointI(2, 0), new PointI(1, 1), 
					new PointI(0, 2), new PointI(-1, 1), new PointI(-2, 0), new PointI(-1, -1) },
		};

		/// <summary>
		/// The root effect and its four fire children all come from the same prefab.
		/// </summary>
		[PrefabPool("FX/Prefab/Fx_airplane_active", "2DRoot")]
		private Transform fx;
		[PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "up_fire")]
		private Transform up;
		[PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "down_fire")]
		private Transform down;
		[PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "right_fire")]
		private Transform right;
		[PrefabPool("FX/Prefab/Fx_airplane_active", ChildPath = "left_fire")]
		private Transform left;

		[Injection]
		private StageData stageData;

		private BombSpawner.SpawnButterfly spawnButterflyMsg = new BombSpawner.SpawnButterfly();
		
		public HomingBomb() : base()
		{
		}
		public void Setup(PointI cell)
		{
			BeginSetup();
			Cell = cell;
			SetBoomSound("ButterflyFly");
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			Lock(Cell);
			// The effect stays hidden until OnExecuting places it, but its direction children are
			// chosen now from the current Cell.
			fx.SetActive(false);
			UpdateFXDirections();
		}
		protected override IEnumerator OnExecuting()
		{
			yield return Wait(Cell);

			// A bomb tile at Cell gets the Bomb destroy animation plus an extra 0.5 s before the
			// blast; any other tile fades immediately.
			if (Grid.GetTile(Cell) is BombTile)
			{
				DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);
				yield return WaitFor.GameSeconds(0.5f);
			}
			else
				DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
			fx.localPosition = Coordinates.CellToWorld(Cell, 0f);
			fx.localScale = Vector3.one * 1.15f;
			// While Scouter is active the effect stays hidden, but destruction and the message
			// still run.
			if(Scouter.IsActive() == false)
				fx.SetActive(true);
			PlayBoomSound();
			TriggerBoomHaptic();
			NotifyBursted();
				
			new FlashTileLight().Setup(new FlashTileLight.Option() {
				Position = (Cell).ToVector2(),
				Color = new Color(0.2f, 0.75f, 1.0f, 1.0f), Range = new RangeI(1, 4), LifeTime = 0.8f, Delay = 0.05f, Intensity = 1.9f});
			yield return DestroyTileSequential(SEQUENCE, 1, 1, Tile.DestroyAnimation.Fade, false, false, 0.05f, false, false);
			spawnButterflyMsg.Dispatch(this, Cell);

			yield return WaitFor.GameSeconds(0.5f);
			fx.SetActive(false);
		}

		protected override void Despawn()
		{
			Despawn(this);
		}

		private void UpdateFXDirections()
		{
			fx.Rotate(Vector3.left, 90f);
			up.SetActive(stageData.IsBlocked(Cell + SEQUENCE[0][0]) == false);
			right.SetActive(stageData.IsBlocked(Cell + SEQUENCE[0][1]) == false);
			down.SetActive(stageData.IsBlocked(Cell + SEQUENCE[0][2]) == false);
			left.SetActive(stageData.IsBlocked(Cell + SEQUENCE[0][3]) == false);
		}
	}
}
