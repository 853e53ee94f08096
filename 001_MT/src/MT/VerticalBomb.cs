/*
 * Runs a vertical bomb that clears its own cell and then dispatches SpawnStraight twice to send
 * straight parts up and down from it. Before executing, it registers and locks its cell. After
 * waiting on the cell, it destroys the tile there, pausing half a second when that tile was a
 * BombTile, and then fires its burst notice, boom sound and haptic.
 */
using System.Collections;
using Melvezo;

namespace MT
{
    public class VerticalBomb : Bomb, IResettableEntity<PointI>
    {
        /// <summary>
        /// A single message instance is reused for both dispatches.
        /// </summary>
        private BombSpawner.SpawnStraight spawnStraightMsg = new BombSpawner.SpawnStraight();

        public void Setup(PointI cell)
        {
            BeginSetup();

            Cell = cell;
            SetBoomSound("RocketExplosion");

            Fsm.Setup(this, Bomb.State.Execute);

            EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            AddDestroyableUsedBomb(Cell);
            Lock(Cell);
        }

        protected override IEnumerator OnExecuting()
        {
            yield return Wait(Cell);

            // 기존 타일이 폭탄 타일이면 잠시 기다린다
            if(this.Grid.GetTile(Cell) is BombTile)
            {
                DestroyTile(Cell, Tile.DestroyAnimation.Bomb, false, false);

                yield return WaitFor.GameSeconds(0.5f);
            }
            else
            {
                DestroyTile(Cell, Tile.DestroyAnimation.Fade, false, false);
            }

            NotifyBursted();
            PlayBoomSound(1f, 0f);
            TriggerBoomHaptic(0f);

            // 파츠를 스폰시킨다
            spawnStraightMsg.Dispatch(this, Cell, PointI.Top, DeployOrderAtStart);
            spawnStraightMsg.Dispatch(this, Cell, PointI.Bottom, DeployOrderAtStart);

            PullNearTile(Cell, Cell, PointI.Top);

            yield return WaitFor.GameSeconds(0.5f);
        }

        protected override void Despawn()
        {
            Bomb<VerticalBomb>.Despawn(this);
        }
    }
}
