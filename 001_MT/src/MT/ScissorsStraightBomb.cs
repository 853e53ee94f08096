/*
 * Sweeps one straight line from a start cell toward the edge of the active grid area. Setup
 * records the start, direction and deploy order. Execution copies the deploy order to
 * DeployOrderAtStart, plays FxName at FxOrigin and waits briefly. It then starts a moving light
 * and advances cell by cell until the grid's active area ends or the bomb completes. Each step
 * locks, waits, destroys and pulls tiles in toward the start. The light is released in OnCleanup.
 */
using System.Collections;
using Melvezo;

namespace MT
{
	public class ScissorsStraightBomb : Bomb, IResettableEntity<PointI, PointI, int>
	{
		/// <summary>
		/// Example: with three cells left inside the area, the sweep lasts about 0.16 + 3 × 0.075 =
		/// 0.385 s of game time.
		/// </summary>
		const float START_DELAY = 0.16f;
		const float INTERVAL = 0.075f;

		PointI origin;
		PointI direction;
		int deployOrder;
		MovingTileLight light;
		
		public ScissorsStraightBomb() : base()
		{
		}

		/// <summary>
		/// Setup does not assign these, so whoever spawns the bomb has to set them before
		/// execution.
		/// </summary>
		public string FxName { get; set; }
		public PointI FxOrigin { get; set; }

		public void Setup(PointI cell, PointI dir, int deployOrder_)
		{
			BeginSetup();

			Cell = cell;
			// origin stays fixed at the start cell while Cell advances. PullNearTile relies on
			// that fixed point.
			origin = cell;
			direction = dir;
			deployOrder = deployOrder_;

			Fsm.Setup(this, State.Execute);
			
			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();

			// The light is also set to null when the sweep is never reached, so cleanup can safely
			// run more than once.
			if (light != null)
			{
				light.Cleanup();
				light = null;
			}
		}

		protected override void OnBeforeExecute()
		{
			// The deploy order passed to Setup is only applied at execution, when it is copied
			// onto DeployOrderAtStart.
			DeployOrderAtStart = deployOrder;
		}

		protected override IEnumerator OnExecuting()
		{
			FXPlayer.PlayOneShot(FxName, Coordinates.CellToWorld(FxOrigin, 0f), 2f, 0f, 1f, "2DRoot");
			
			yield return WaitFor.GameSeconds(START_DELAY);

			light = new MovingTileLight();
			light.Setup(new MovingTileLight.Option
			{
					From = Cell.ToVector2(),
					Dir = direction.ToVector2(),
					Speed = 20f,
					Color = new UnityEngine.Color(1f, 0.75f, 0.2f, 1f),
					Range = new RangeI(1, 3),
					LifeTime = 1.0f,
					Delay = 0.1f,
					Intensity = 1.9f
			});

			var target = Cell + direction;
			// The target is locked before the wait so that nothing else claims it during the 0.075
			// s pause. IsCompleted lets an outside completion stop the sweep between steps.
			while (Grid.IsInsideActiveArea(target) && !IsCompleted)
			{
				Lock(target);

				yield return WaitFor.GameSeconds(INTERVAL);

				DestroyTile(target, Tile.DestroyAnimation.Fade, true, false);
				
				// Cell follows the sweep, so the next target is always one step past the cell just
				// destroyed.
				Cell = target;

				PullNearTile(origin, Cell, direction);

				target = Cell + direction;
			}
		}

		protected override void Despawn()
		{
			base.Despawn<ScissorsStraightBomb>(this);
		}
	}
}
