/*
 * Combines this bomb with the bomb at another cell into a cross blast. The partner is drawn into
 * Cell, Cell bursts and the eight surrounding cells are destroyed. Four straight bombs are then
 * dispatched from the orthogonal neighbours, heading outward. OnBeforeExecute locks Cell and all
 * eight neighbours so that nothing else claims them while the sequence plays.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace MT
{
	public class CrossBomb : Bomb, IResettableEntity<PointI, PointI>
	{
        /// <summary>
        /// The first four entries are the orthogonal neighbours and the last four are the
        /// diagonals. OnExecuting relies on this order when it unlocks only the first four.
        /// </summary>
        public static readonly PointI[] BOOMPOINT = { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left, new PointI(-1, -1), new PointI(1, -1), new PointI(1, 1), new PointI(-1, 1) };
        private static readonly PointI[] STRAIGHT_DIRECTION = { PointI.Top, PointI.Right, PointI.Bottom, PointI.Left };

		private PointI other;
		private BombSpawner.SpawnStraight spawnStraightMsg = new BombSpawner.SpawnStraight();
		
		public void Setup(PointI cell, PointI otherCell)
		{
			BeginSetup();

			Cell = cell;
			other = otherCell;

			SetBoomSound("LineLineCombo");

			Fsm.Setup(this, State.Execute);

			EndSetup();
		}

		protected override void OnBeforeExecute()
		{
            //깨지는 타일을 놔두고 폭탄으로 점령하는 것을 방지
            AddDestroyableUsedBomb(Cell);
            AddDestroyableUsedBomb(other);

            //선택된 폭탄이 깨질 때까지 대상에 넣으면 안됨                        
            Lock(Cell);
            foreach (PointI point in BOOMPOINT)
            {
                PointI targetcell = Cell + point;
                Lock(targetcell);
            }
        }

		protected override IEnumerator OnExecuting()
		{
			DestroyTile(other, Tile.DestroyAnimation.Focus, Cell, false, false, false);
			yield return WaitFor.GameSeconds(0.3f);

            DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);
            yield return WaitFor.GameSeconds(0.5f);

			foreach (PointI pi in BOOMPOINT)
			{
				PointI target = Cell + pi;
                // The partner cell was already destroyed toward Cell above, so it is skipped here.
                if (target != other)
				    DestroyTile(target, Tile.DestroyAnimation.Fade, false, false);
			}

			yield return WaitFor.GameSeconds(0.15f);

			PlayBoomSound();
			TriggerBoomHaptic();

            // Only the four orthogonal neighbours are unlocked, because the straight bombs
            // dispatched below start on them. The partner cell is left as it is.
            for (int i = 0; i < 4; i++)
            {
                PointI point = BOOMPOINT[i];
                PointI cell = Cell + point;
                if(cell != other)
                    Unlock(cell);
            }


			foreach (PointI direction in STRAIGHT_DIRECTION)
			{
				PointI targetCell = Cell + direction;

				// Each straight bomb starts on the neighbouring cell and travels in that
				// neighbour's direction.
				spawnStraightMsg.Dispatch(this, targetCell, direction, DeployOrderAtStart);
			}
		}

		protected override void Despawn()
		{
			Bomb<CrossBomb>.Despawn(this);
		}
	}
}
