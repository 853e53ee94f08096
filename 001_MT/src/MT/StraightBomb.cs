/*
 * Runs a bomb that travels cell by cell from its origin in one direction, destroying each tile it
 * reaches until it leaves the active area or completes. Setup records the origin, direction and
 * deploy order and starts the state machine in Execute. The execution coroutine plays the missile
 * effect, launches a moving light after a short delay, and then locks, waits on and destroys each
 * next cell. A PuddingTile destroyed on this bomb's order stops the effect and switches the bomb
 * to Completed, which ends the loop.
 */
using System;
using System.Collections;
using Melvezo;

namespace MT
{
    public class StraightBomb : Bomb, IResettableEntity<PointI, PointI, int>
    {
        /// <summary>
        /// START_DELAY is the wait between the effect and the first cell, and INTERVAL is the wait
        /// between locking a cell and destroying it.
        /// </summary>
        private const float START_DELAY = 0.08f;
        private const float INTERVAL = 0.036f;

        private PointI origin;
        private PointI direction;
        private int deployOrder;

        /// <summary>
        /// Set by PlayFx and stopped early when a PuddingTile ends the run.
        /// </summary>
        private FXPlayer fx = null;

        private MovingTileLight light = null;

        public void Setup(PointI cell, PointI dir, int deployOrder_)
        {
            BeginSetup();

            Cell = cell;
            origin = cell;
            direction = dir;
            deployOrder = deployOrder_;

            Fsm.Setup(this, Bomb.State.Execute);

            EndSetup();
        }
        
        protected override void OnCleanup()
        {
            base.OnCleanup();

            fx = null;

            if(light != null)
            {
                light.Cleanup();
                light = null;
            }
        }

        protected override void OnBeforeExecute()
        {
            // The deploy order passed to Setup is applied when execution starts.
            DeployOrderAtStart = deployOrder;

        }

        protected override IEnumerator OnExecuting()
        {
            PlayFx();
            yield return WaitFor.GameSeconds(START_DELAY);

            // 이펙트가 나올 때 빛을 쏜다
            light = new MovingTileLight();
            light.Setup(new MovingTileLight.Option
            {
                From = Cell.ToVector2(),
                Dir = direction.ToVector2(),
                Speed = 20f,
                Color = new UnityEngine.Color(1f, 0.75f, 0.2f, 1f),
                Range = new RangeI(1, 3),
                LifeTime = 1f,
                Delay = 0.1f,
                Intensity = 1.9f,
            });

            var target = Cell + direction;
            // IsCompleted is checked on every step, so a PuddingTile hit stops the travel at that
            // cell.
            while(this.Grid.IsInsideActiveArea(target)
                && !IsCompleted)
            {
                // The target is locked before the wait so it is held until the destroy runs.
                Lock(target);
                yield return WaitFor.GameSeconds(INTERVAL);
                DestroyTile(target, Tile.DestroyAnimation.Fade, true, false);
                // Cell follows the head of the blast, so the light and the next target advance
                // from here.
                Cell = target;
                PullNearTile(origin, Cell, direction);
                target = Cell + direction;
            }
        }

        protected override void Despawn()
        {
            Bomb<StraightBomb>.Despawn(this);
        }

        [Handler]
        void Handler(Tile.DestroyBegined msg)
        {
            // Only destructions ordered by this bomb are considered.
            if(msg.OrderEntity == this)
            {
                // 푸딩 타일을 만나면 그 타겟에서 소멸한다-_-;
                if(msg.Tile is PuddingTile)
                {
                    fx?.Stop();
                    fx = null;

                    Fsm.SwitchTo(State.Completed);
                }
            }
        }

        [Handler]
        protected override void Handler(Tile.Destroyed msg)
        {
            base.Handler(msg);
            if(msg.OrderEntity == this)
            {
                // 푸딩 타일을 만나면 그 타겟에서 소멸한다-_-;
                if(msg.Tile is PuddingTile)
                {
                    fx?.Stop();
                    fx = null;

                    Fsm.SwitchTo(State.Completed);

                    // Cleans up the light at the pudding hit. OnCleanup also does this if the
                    // light is still set.
                    if(light != null)
                    {
                        light.Cleanup();
                        light = null;
                    }
                }
            }
        }

        protected virtual void PlayFx()
        {
            // 이펙트를 재생한다
            this.fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_missile_left_01",
                Coordinates.CellToWorld(Cell, baseZ: 0f), 2f, GetFXAngle(), 2f, "2DRoot");
        }
        
        /// <summary>
        /// Maps the direction to the effect rotation: (0,-1) gives 90, (0,1) gives -90, (1,0) gives
        /// 0, and any other direction, including (-1,0), gives 180.
        /// </summary>
        private float GetFXAngle()
        {
            if(direction.x == 0 && direction.y == -1)
            {
                return 90f;
            }
            else if(direction.x == 0 && direction.y == 1)
            {
                return -90f;
            }
            else if(direction.x == 1 && direction.y == 0)
            {
                return 0f;
            }
            else
            {
                return 180f;
            }
        }
    }
}
