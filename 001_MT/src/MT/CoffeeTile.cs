using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 커피 추
    /// 
    /// - 타입 : 6
    /// - 이동타입 : 0
    /// - 타겟타입 : 0
    /// - 파괴타입 : 0
    /// </summary>
    public class CoffeeTile : Tile, IResettableEntity
    {
        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        public override TileView View { get; protected set; }


        #region method - public
        
        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup()
        {
            this.BeginSetup();
            this.OnSetup();
            
            // Fade is in effect only during the steps below. The value set before EndSetup is the
            // one that stays.
            this.FixedDestoryAnimation = DestroyAnimation.Fade;

            this.Cell = Coordinates.INVALID_CELL;

            this.SetHitCase(HitType.E);
            this.SetMoveType(MoveType.A);

            this.SetTapSound("CoffeeTap");
            this.SetDestroySound("CoffeeDestroy");

            this.View.SetSprite("0alpha");

            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);
            
            // Manual is the destroy animation left on the tile once setup finishes.
            this.FixedDestoryAnimation = DestroyAnimation.Manual;

            this.EndSetup();
        }

        /// <summary>
        /// 정리될 때 호출된다.
        /// </summary>
        protected override void OnCleanup()
        {
            // The base cleanup runs first. Then the FSM is stopped and the animator is returned to
            // its pool.
            base.OnCleanup();

            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
        }

        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static CoffeeTile Spawn()
        {
            return EntityPool<CoffeeTile>.Spawn();
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(CoffeeTile tile)
        {
            EntityPool<CoffeeTile>.Despawn(tile);
        }

        #endregion


        #region method - handler

        /// <summary>
        /// 매칭 관점에서 타일이 우리 타일인지 확인한다.
        /// </summary>
        public override bool IsMatchable(Tile tile)
        {
            // 매칭되지 않는다.
            return false;
        }

        /// <summary>
        /// Destroyed 상태에서 Delay 상태로 들어가기 전에 호출된다.
        /// </summary>
        protected override void OnDestroyedBegin()
        {
            // This plays at the world position of the tile's current cell and runs before the
            // Destroyed state moves on to Delay.
            FXPlayer.PlayOneShot("FX/Prefab/Fx_coffee_hit_01", Coordinates.CellToWorld(this.Cell), 1f, 0f, 1.2f, "2DRoot");
        }

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            // Only coffee tiles count as the same kind. Matching is still refused by IsMatchable.
            return tile is CoffeeTile;
        }
        #endregion
    }
}
