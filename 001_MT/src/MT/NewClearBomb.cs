/*
 * Two-cube combo that clears every active cell, spreading outward from Cell. OnBeforeExecute
 * groups the active cells into square rings by distance and locks them. OnExecuting first destroys
 * the partner cube at `other`, waits 0.3 s, then flashes light and plays the boom. It then
 * destroys one ring at a time with INTERVAL between rings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
	/// <summary>
	/// 큐브 + 큐브 조합: 두 큐브가 합쳐진 자리에서부터 활성 영역의 모든 타일을 차례로 파괴한다.
	/// </summary>
	public class NewClearBomb : Bomb,
		IResettableEntity<PointI, PointI>
	{
		const float INTERVAL = 0.05f;

		private PointI other;
		/// <summary>
		/// Index is the ring's distance from Cell; the list is rebuilt on every execution and
		/// cleared on cleanup because the entity is pooled.
		/// </summary>
		private List<List<PointI>> rings = new List<List<PointI>>();

		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();
			Cell = cell;
			other = otherCell;
			SetBoomSound("BombBombCombo");
			// The FSM starts directly in Execute, with no idle state.
			Fsm.Setup(this, State.Execute);
			EndSetup();
		}

		protected override void OnCleanup()
		{
			base.OnCleanup();
			rings.Clear();
		}

		protected override void OnBeforeExecute()
		{
			AddDestroyableUsedBomb(Cell);
			AddDestroyableUsedBomb(other);

			// 중심에서의 거리별로 활성 셀을 묶는다
			foreach (var c in Grid.ActiveCells)
			{
				var d = c - Cell;
				// Chebyshev distance, so each ring is a square. Example: Cell (1,1) and cell (3,4)
				// give d=(2,3), so the cell goes to rings[3].
				var distance = Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y));
				// Pads the list so every distance up to the farthest cell has an entry; an empty
				// ring still costs one interval.
				while (rings.Count <= distance)
				{
					rings.Add(new List<PointI>());
				}
				rings[distance].Add(c);
				Lock(c);
			}
		}

		protected override IEnumerator OnExecuting()
		{
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, true, false, true);
			yield return WaitFor.GameSeconds(0.3f);

			new FlashTileLight().Setup(new FlashTileLight.Option
			{
				Position = Cell.ToVector2(),
				Color = new Color(1f, 1f, 1f, 1f),
				Range = new RangeI(1, 9),
				LifeTime = 1f,
				Delay = 0.05f,
				Intensity = 0.9f
			});
			PlayBoomSound();
			TriggerBoomHaptic();
			NotifyBursted();

			foreach (var ring in rings)
			{
				foreach (var c in ring)
				{
					DestroyTile(c, Tile.DestroyAnimation.Fade, true, true);
				}
				yield return WaitFor.GameSeconds(INTERVAL);
			}
		}

		protected override void Despawn()
		{
			Despawn(this);
		}
	}
}
