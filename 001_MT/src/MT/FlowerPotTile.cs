/*
 * Defines a levelled flower pot tile with two visual effects. A change effect plays when it loses
 * a level or is destroyed. An idle effect plays after a random pause while the tile is idle, or at
 * once when it is tapped. Effect handles are kept in fields and cleared by cleanup callbacks
 * registered on each effect, so a null field means no effect is running. On destruction, the
 * change effect is placed on the UI canvas by converting the cell position from the stage camera
 * to the UI camera.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 화분
    /// 
    /// - 타입 : 2
    /// - 이동타입 : 0
    /// - 타겟타입 : 1
    /// - 파괴타입 : 5
    /// </summary>
    public class FlowerPotTile : LevelTile, IResettableEntity<int>
    {
        #region property

        /// <summary>
        /// Bound from the scene and used only to place the destroy effect in UI space.
        /// </summary>
        [SceneObject("UIRoot/Camera")] private Camera uiCamera;
        
        [Injection] private StageCameraController stageCameraController;


        /// <summary>
        /// Set while a change effect is alive; its cleanup callback sets the field back to null.
        /// </summary>
        private FXPlayer changeFx;
        private FXPlayer idleFx;

        /// <summary>
        /// Seconds left before the next idle effect, drawn between 0 and IDLE_FX_WAIT_MAX_TIME at
        /// setup and after each finished idle effect.
        /// </summary>
        private float idleFxWaitTime;
        /// <summary>
        /// True once the countdown has started an idle effect. When that effect ends and idleFx
        /// turns null, OnIdleUpdating sees this flag and draws a new wait.
        /// </summary>
        private bool idleFxPlaying;

        private readonly float CHANGE_FX_TIME = 1.0f;
        private readonly float IDLE_FX_TIME = 5.0f;
        private readonly float IDLE_FX_WAIT_MAX_TIME = 5.0f;

        [PrefabPool("Tile/FlowerPotTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }
        #endregion


        #region method - public
        
        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup(int level)
        {
            this.BeginSetup();
            this.OnSetup();

            this.Cell = Coordinates.INVALID_CELL;

            this.SetHitCase(HitType.B);
            this.SetMoveType(MoveType.A);

            this.SetTapTremble(true);

            this.SetTapSound("FlowerPotTap");
            this.SetDestroySound("FlowerPotDestroy");
            this.SetHitSound("FlowerPotDestroy");

            this.Level  = level;

            this.UpdateLevelSprite();
            
            this.View.SetSortingOrder(StageSortingOrder.Tile);
            
            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);

            this.idleFxWaitTime = UnityEngine.Random.Range(0f, IDLE_FX_WAIT_MAX_TIME);
            this.idleFxPlaying = false;

            this.EndSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();

            // The change effect is only dropped here, while the idle effect is despawned.
            this.changeFx = null;
            
            if (this.idleFx != null)
                FXPlayer.Despawn(this.idleFx);
        }


        #endregion


        #region method - static
        /// <summary>
        /// 생성한다.
        /// </summary>
        public static FlowerPotTile Spawn(int level = 1)
        {
            return EntityPool<FlowerPotTile>.Spawn(level);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(FlowerPotTile tile)
        {
            EntityPool<FlowerPotTile>.Despawn(tile);
        }

        #endregion


        #region method - handler
        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is FlowerPotTile;
        }

        /// <summary>
        /// 수집 대상의 타일인지 확인한다.
        /// </summary>
        protected override bool IsCollectingTile()
        {
            // 순회 
            foreach (Objective objective in EntitySystem.Enumerable<Objective>())
            {
                var flowerPotObjective = objective as FlowerPotObjective;
                
                // 화분 목표라면
                if (flowerPotObjective != null)
                {
                    // 수집 중인 타일인가?
                    if (flowerPotObjective.IsCollectingTile(this))
                    {
                        // 그렇다.
                        return true;
                    }
                }
            }

            // 아니다.
            return false;
        }


        protected override void OnPlayTap()
        {
            // Tapping starts the idle effect at once without setting idleFxPlaying. When that
            // effect ends, the countdown resumes from its current value instead of drawing a new
            // wait.
            if (this.idleFx == null)
                this.PlayIdleFx();
        }

        protected override void OnLevelDown()
        {
            PlayChangeFx(Coordinates.CellToWorld(Cell));
        }

        protected override void OnDestroyedBegin()
        {
            // The cell's world position is taken into the stage camera's viewport (0 to 1 per
            // axis) and then into the UI camera's world space, so the effect lands over the same
            // screen spot.
            Vector3 cameraRate = this.stageCameraController.Camera.WorldToViewportPoint(Coordinates.CellToWorld(Cell));
            Vector3 worldPos = this.uiCamera.ViewportToWorldPoint(cameraRate);
            this.PlayChangeFx(worldPos, "UIRoot/StageEffectCanvas");
            
            if (this.changeFx != null)
            {
                // The effect is moved to the UI layer, and its position is set again to the
                // converted point.
                this.changeFx.Fx.SetLayer("UI");
                this.changeFx.Fx.position = worldPos;
            }
        }

        protected override void OnIdleUpdating()
        {
            if (this.idleFx == null)
            {
                // idleFx is null while the flag is still set, which means the last
                // countdown-started effect has ended, so a new wait is drawn.
                if (this.idleFxPlaying)
                {
                    this.idleFxWaitTime = UnityEngine.Random.Range(0f, IDLE_FX_WAIT_MAX_TIME);
                    this.idleFxPlaying = false;
                }
                
                // Example: a wait of 0.03 with 0.02 s frames becomes 0.01, then -0.01 on the next
                // frame, which starts the effect.
                if (0 < this.idleFxWaitTime)
                {
                    this.idleFxWaitTime -= Time.deltaTime;
                }

                if (this.idleFxWaitTime < 0)
                {
                    this.PlayIdleFx();
                    this.idleFxPlaying = true;
                }
            }
        }

        private void PlayChangeFx(Vector3 vec, string parent = "2DRoot")
        {
            // Each call replaces the stored handle with the newest change effect.
            this.changeFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_flowerpot_change_01", vec, CHANGE_FX_TIME, 0f, 1.2f, parent);

            if (this.changeFx != null)
                this.changeFx.SetActionOnCleanup(() => this.changeFx = null);
        }

        private void PlayIdleFx()
        {
            // The idle effect sits at the cell's world position under 2DRoot, and its cleanup
            // callback clears idleFx so the countdown can run again.
            this.idleFx = FXPlayer.PlayOneShot("FX/Prefab/Fx_flowerpot_idle_01", Coordinates.CellToWorld(Cell), IDLE_FX_TIME, 0f, 1.5f, "2DRoot");

            if (this.idleFx != null)
                this.idleFx.SetActionOnCleanup(() => this.idleFx = null);
        }

        #endregion


    }
}
