/*
 * Pooled pudding obstacle tile with a level. Setup sets the hit and move types, tap tremble,
 * sounds, level, sprite, sorting order, an animator and the fragment names. It starts with an
 * invalid cell and the FSM in Unplaced until the tile is placed. Spawn and Despawn wrap
 * EntityPool, with a default level of 1.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 푸딩
    /// 
    /// - 타입 : 3
    /// - 이동타입 : 1
    /// - 타겟타입 : 1
    /// - 파괴타입 : 5
    /// </summary>
    public class PuddingTile : LevelTile, IResettableEntity<int>
    {
        [PrefabPool("Tile/PuddingTile", "2DRoot/Stage")]
        public override TileView View { get; protected set; }


        #region method - public
        
        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup(int level)
        {
            this.BeginSetup();
            this.OnSetup();

            // No cell until the tile is placed on the board.
            this.Cell = Coordinates.INVALID_CELL;

            this.SetHitCase(HitType.B);
            this.SetMoveType(MoveType.C);

            this.SetTapTremble(true);

            this.SetTapSound("PuddingTap");
            this.SetDestroySound("PuddingDestroy");
            this.SetHitSound("PuddingDestroy");

            this.Level  = level;

            this.UpdateLevelSprite();
            this.View.SetSortingOrder(StageSortingOrder.Tile);

            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);

            // Three names are appended in order, and the first is null.
            this.FragmentName.Add(null);
            this.FragmentName.Add("PuddingTileLv2Fragment");
            this.FragmentName.Add("PuddingTileLv3Fragment");
            
            this.EndSetup();

        }
        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static PuddingTile Spawn(int level = 1)
        {
            // Spawn passes the level through the pool to Setup.
            return EntityPool<PuddingTile>.Spawn(level);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(PuddingTile tile)
        {
            EntityPool<PuddingTile>.Despawn(tile);
        }
        #endregion


        #region method - handler

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            // Any pudding tile counts as the same kind, whatever its level.
            return tile is PuddingTile;
        }
        #endregion
    }
}
