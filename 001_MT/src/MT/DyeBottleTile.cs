/*
 * Defines a levelled obstacle tile that spawns a DyeBottleBomb on its own cell once its
 * destruction finishes. LevelTile.Destroy absorbs hits until the level runs out. This class does
 * not override OnCleanup, so LevelTile.OnCleanup cleans up the state machine and the animator.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 물감 주머니
    /// 
    /// - 타입 : 7
    /// - 이동타입 : 0
    /// - 타겟타입 : 1
    /// - 파괴타입 : 5
    /// </summary>
    public class DyeBottleTile : LevelTile, IResettableEntity<int>, IBombSpawnable
    {
        [PrefabPool("Tile/DyeBottleTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }


        #region method - public
        
        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup(int level)
        {
            this.BeginSetup();
            this.OnSetup();

            this.Cell = Coordinates.INVALID_CELL;

            this.SetHitCase(HitType.D);
            this.SetMoveType(MoveType.A);

            this.SetTapTremble(true);

            this.SetTapSound("DyeBottleTap");
            this.SetDestroySound("DyeBottleDestroy");
            this.SetHitSound("DyeBottleDestroy");
            
            // Level must be set before UpdateLevelSprite, which picks the sprite from it.
            this.Level  = level;

            this.UpdateLevelSprite();

            this.View.SetSortingOrder(StageSortingOrder.Tile);

            this.Animator = EntityPool<TileAnimator>.Spawn(this);
            
            this.Fsm.Setup(this, State.Unplaced);
            
            this.EndSetup();
        }
        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static DyeBottleTile Spawn(int level = 1)
        {
            // With the default level 1, the first hit lowers the level to 0, and LevelTile.Destroy
            // then goes on to a full destroy.
            return EntityPool<DyeBottleTile>.Spawn(level);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(DyeBottleTile tile)
        {
            EntityPool<DyeBottleTile>.Despawn(tile);
        }

        #endregion


        #region method - handler
        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is DyeBottleTile;
        }

        /// <summary>
        /// Destroyed 상태에서 Delay 상태로 들어가기 전에 호출된다.
        /// </summary>
        protected override void OnDestroyedEnd()
        {
            // The tile is declared IBombSpawnable and is passed as the bomb's owner, together with
            // the cell it was destroyed on.
            Bomb<DyeBottleBomb>.Spawn(this, this.Cell);
        }
        #endregion
    }
}
