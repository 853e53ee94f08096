/*
 * Defines a tile that is taken from a pool, configured in Setup and destroys itself as soon as a
 * deploy succeeds, so it never stays on the board. Setup runs between BeginSetup and EndSetup and
 * leaves the state machine Unplaced. OnCleanup undoes the state machine and returns the animator
 * to its pool.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 체리
    /// 
    /// - 타입 : 2
    /// - 이동타입 : 0
    /// - 타겟타입 : 1
    /// - 파괴타입 : 0
    /// </summary>
    public class CherryTile : Tile, IResettableEntity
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

            // INVALID_CELL marks the tile as not yet on the board.
            this.Cell = Coordinates.INVALID_CELL;
            this.View.SetSprite("Tile/cherry");
            this.View.SetSortingOrder(StageSortingOrder.Tile);
            
            this.SetHitCase(HitType.A);
            this.SetMoveType(MoveType.A);

            // Each setup takes a fresh animator from the pool and OnCleanup hands it back, so
            // Setup and OnCleanup must stay paired.
            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);

            this.EndSetup();
        }

        /// <summary>
        /// 정리될 때 호출된다.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();

            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
        }

        /// <summary>
        /// 배치한다.
        /// </summary>
        public override bool Deploy(PointI cell)
        {
            // If the base placement fails, the cherry is not destroyed and false is returned.
            if (base.Deploy(cell) == false)
            {
                return false;
            }

            // 체리는 바로 터진다.
            this.Destroy(this, DestroyType.Self, DestroyAnimation.None);
            // True is returned even though the tile has already started destroying itself.
            return true;
        }

        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static CherryTile Spawn()
        {
            return EntityPool<CherryTile>.Spawn();
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(CherryTile cherryTile)
        {
            EntityPool<CherryTile>.Despawn(cherryTile);
        }

        #endregion


        #region method - handler

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            // Only the type is compared, so any two cherry tiles count as the same kind.
            return tile is CherryTile;
        }
        #endregion
    }
}
