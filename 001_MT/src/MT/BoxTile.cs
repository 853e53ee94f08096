/*
 * Builds a pooled box overlay that hides the tile it holds and soaks up hits by level. Spawn
 * passes the level and the held tile to EntityPool in the same order that Setup(int, Tile) takes
 * them. The inherited Destroy then lowers Level on each hit and plays the tremble, fragment and
 * hit sound while Level stays above zero. The box itself is destroyed only once Level reaches
 * zero.
 */
using Melvezo;
using JetBrains.Annotations;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 하나의 칸 위에 있는 '박스 타일'에 대한 클래스
    /// 
    /// 단계는 0-2이고, HP=Level이다. (lv1, lv2, lv3에 각각 2, 1, 0)
    /// 레벨>0일 때에는 칸에 채워진 타일은 Destroy가 아니라 Hit 되고만다.
    /// </summary>
    public class BoxTile : ContainableLevelOverlayTile, IResettableEntity<int, Tile>
    {
        #region Data

        #endregion //Data

        #region Core
        #region IEntity
        #region IResettableEntity
        /// <summary>
        /// 보관타일 - 액션 설정
        /// </summary>
        [PrefabPool("Stage/ObstacleBox", "2DRoot/Stage")]
        public override TileView    View { get; protected set; }

        public void Setup(int level, [CanBeNull] Tile tile)
        {
            BeginSetup();
            OnSetup();
            Cell = Coordinates.INVALID_CELL;
            SetHitCase(HitType.D);
            SetMoveType(MoveType.A);
            IsContentMatchable = false;

            SetTapTremble(true);
            SetTapSound("BoxTap");
            SetDestroySound("BoxDestroy");
            SetHitSound("BoxDestroy");
            // Level must be set before UpdateLevelSprite. The base version shows view index
            // Max(Level - 1, 0), so Level 3 shows index 2, and Level 1 or 0 shows index 0.
            Level = level;
            UpdateLevelSprite();

            View.SetSortingOrder(StageSortingOrder.OverlayGroup1);

            ContainTileRaw = tile;
            // The animator spawned here is despawned by ContainableOverlayTile.OnCleanup. It must
            // exist before Deploy or Place forwards it to the held tile.
            Animator       = EntityPool<TileAnimator>.Spawn(this);
            Fsm.Setup(this, State.Unplaced);

            //관련 조각 세팅 
            FragmentName.Add("BoxTileLv1Fragment");
            FragmentName.Add("BoxTileLv2Fragment");
            FragmentName.Add("BoxTileLv3Fragment");

            EndSetup();
        }

        public static BoxTile Spawn(Tile tile, int level = 1)
        {
            return EntityPool<BoxTile>.Spawn(level, tile);
        }

        public static void Despawn(BoxTile tile)
        {
            EntityPool<BoxTile>.Despawn(tile);
        }

        /// <summary>
        /// test와 같은 블록타일인가
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is BoxTile;
        }
        #endregion //IResettableEntity
        #endregion //IEntity
        /// <summary>
        /// Returning true makes GetContainTile return null unless seeThrough is set. Because of
        /// this, objective scoring that calls GetContainTile() with default arguments never sees
        /// what is inside a box.
        /// </summary>
        public override bool IsHidingContainTile()
        {
            return true;
        }
        #endregion //Core

        #region Service
        #endregion //Service

        #region Test
        #endregion //Test
    }
}
