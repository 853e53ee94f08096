/*
 * Drives a pooled iron effect in a straight line. After a 0.3 s shake at Cell, it moves one cell
 * every 0.1 s along direction, locking and completely destroying each cell, starting with its own.
 * It stops when it leaves the active area or the bomb completes. Cell advances with each step, so
 * it ends on the last destroyed cell. Setup shows the child sprite that matches the direction.
 */
using System.Collections;
using UnityEngine;
using Melvezo;


namespace MT
{
	public class IronBomb : Bomb,
		IResettableEntity<PointI, PointI>
	{
		/// <summary>
		/// Shake offsets in world units, as six keyframes interpolated over 0.3 s.
		/// </summary>
		private static readonly Vector3[] TREMBLE = {
			new Vector3(0f, 0f, 0f),
			new Vector3(0.05f, 0f, 0f),
			new Vector3(-0.05f, 0.05f, 0f),
			new Vector3(0.05f, -0.05f, 0f),
			new Vector3(-0.05f, -0f, 0f),
			new Vector3(0f, 0f, 0f),
		};

		[PrefabPool("Stage/FX_Iron", "2DRoot")]
		private Transform fx;
		[PrefabPool("Stage/FX_Iron", ChildPath = "up")]
		private Transform upSprite;
		[PrefabPool("Stage/FX_Iron", ChildPath = "down")]
		private Transform downSprite;
		[PrefabPool("Stage/FX_Iron", ChildPath = "right")]
		private Transform rightSprite;
		[PrefabPool("Stage/FX_Iron", ChildPath = "left")]
		private Transform leftSprite;

		private PointI direction;

		public IronBomb() : base()
		{
		}
		public void Setup(PointI cell, PointI dir)
		{
			BeginSetup();
			Cell = cell;
			direction = dir;
			UpdateIronSpriteDir();
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
			fx.SetActive(false);
		}
		protected override IEnumerator OnExecuting()
		{
			fx.SetActive(true);
			var tracker = TimeTracker.Create(0.3f);
			var twinCount = TREMBLE.Length - 1;
			var centerPos = Coordinates.CellToWorld(Cell, 0f);
			while (tracker.IsIntervalOver == false)
			{
				var t = tracker.IntervalRate01;
				// twinCount is 5, so index = min(ceil(5t), 4) and index+1 never exceeds 5. For
				// example, t = 0.3 gives ceil(1.5) = 2, which lerps TREMBLE[2] toward TREMBLE[3]
				// by the overall t of 0.3.
				var index = Mathf.Min((int)Mathf.Ceil(twinCount * t), twinCount - 1);
				fx.localPosition = centerPos + Vector3.LerpUnclamped(TREMBLE[index], TREMBLE[index + 1], t);
				yield return WaitFor.Update();
			}
			fx.localPosition = centerPos;

			var target = Cell;
			// On the first pass target equals Cell, so the effect holds still for 0.1 s before its
			// own cell is destroyed; each later pass moves exactly one cell.
			while (Grid.IsInsideActiveArea(target) && IsCompleted == false)
			{
				Lock(target);
				var from = Coordinates.CellToWorld(Cell, 0f);
				var to = Coordinates.CellToWorld(target, 0f);
				tracker = TimeTracker.Create(0.1f);
				while (tracker.IsIntervalOver == false)
				{
					var t = Easing.Linear(tracker.IntervalRate01);
					fx.localPosition = Vector3.LerpUnclamped(from, to, t);
					yield return WaitFor.Update();
				}
				DestroyTileCompeletely(target, Tile.DestroyAnimation.Fade, true, false);
				Cell = target;
				target = Cell + direction;
			}
			fx.SetActive(false);
		}

		protected override void Despawn()
		{
			Despawn(this);
		}

		private void UpdateIronSpriteDir()
		{
			upSprite.SetActive(false);
			downSprite.SetActive(false);
			rightSprite.SetActive(false);
			leftSprite.SetActive(false);

			// On this grid y = -1 maps to the up sprite. Only the four unit axis directions show a
			// sprite; any other direction leaves all four hidden.
			if(direction.x == 0 && direction.y == -1)
				upSprite.SetActive(true);
			else if(direction.x == 0 && direction.y == 1)
				downSprite.SetActive(true);
			else if(direction.x == 1 && direction.y == 0)
				rightSprite.SetActive(true);
			else if(direction.x == -1 && direction.y == 0)
				leftSprite.SetActive(true);
		}
	}
}
