/*
 * Defines a levelled gemstone obstacle that uses MoveType.C, as colour tiles do. On each hit that
 * leaves it alive, LevelTile.Destroy may launch one of its fragments. The fragment names are added
 * during Setup, before EndSetup.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 보석
    /// 
    /// - 타입 : 3
    /// - 이동타입 : 1
    /// - 타겟타입 : 1
    /// - 파괴타입 : 5
    /// </summary>
    public class GemstoneTile : LevelTile, IResettableEntity<int>
    {
        [PrefabPool("Tile/GemstoneTile", "2DRoot/Stage")]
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

            this.SetHitCase(HitType.B);
            this.SetMoveType(MoveType.C);

            this.SetTapTremble(true);

            this.SetTapSound("GemstoneTap");
            this.SetDestroySound("GemstoneDestroy");
            this.SetHitSound("GemstoneDestroy");

            this.Level  = level;

            this.UpdateLevelSprite();
            this.View.SetSortingOrder(StageSortingOrder.Tile);

            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);

            // The list gets three entries. LevelTile.Destroy launches a fragment only when the
            // remaining level is at most the list's count, so surviving levels 1 and 2 both
            // qualify.
            this.FragmentName.Add(null);
            this.FragmentName.Add("GemstoneTileLv2Fragment");
            this.FragmentName.Add("GemstoneTileLv3Fragment");
            
            this.EndSetup();

        }
        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static GemstoneTile Spawn(int level = 1)
        {
            // With the default level 1, a single hit leads to a full destroy.
            return EntityPool<GemstoneTile>.Spawn(level);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(GemstoneTile tile)
        {
            EntityPool<GemstoneTile>.Despawn(tile);
        }
        #endregion


        #region method - handler

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            // Only the type is compared, regardless of level.
            return tile is GemstoneTile;
        }
        #endregion
    }
}
