/*
 * Builds a pooled cotton overlay that hides the tile it holds and absorbs hits by level, in the
 * same way as the box overlay. It differs in three ways. It uses its own hit case and sounds. It
 * shows each level by switching three child sprites on or off instead of the inherited
 * multi-sprite toggle. It also refuses the drop-style Deploy overload. Spawn passes the level and
 * held tile to EntityPool in the order Setup(int, Tile) takes them, and the inherited Destroy
 * lowers Level on each hit.
 */
using Melvezo;
using JetBrains.Annotations;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 하나의 칸 위에 있는 '솜덩이 타일'에 대한 클래스 
    /// 
    /// 단계는 0-2이고, HP=Level이다. (lv1, lv2, lv3에 각각 2, 1, 0)
    /// 레벨>0일 때에는 칸에 채워진 타일은 Destroy가 아니라 Hit 되고만다.
    /// </summary>
    public class CottonTile : ContainableLevelOverlayTile, IResettableEntity<int, Tile>
    {
        #region Data
        /// <summary>
        /// Each of the three level sprites is a child of the cotton prefab, picked by ChildPath,
        /// and is switched by UpdateLevelSprite.
        /// </summary>
        [PrefabPool("Stage/ObstacleCotton", ChildPath = "Sprite/Lv1")] private Transform level1Sprite;

        [PrefabPool("Stage/ObstacleCotton", ChildPath = "Sprite/Lv2")] private Transform level2Sprite;

        [PrefabPool("Stage/ObstacleCotton", ChildPath = "Sprite/Lv3")] private Transform level3Sprite;
        #endregion //Data

        #region Core
        #region IEntity
        #region IResettableEntity
        /// <summary>
        /// 보관타일 - 액션 설정
        /// </summary>
        [PrefabPool("Stage/ObstacleCotton", "2DRoot/Stage")]
        public override TileView    View { get; protected set; }

        public void Setup(int level, [CanBeNull] Tile tile)
        {
            BeginSetup();
            OnSetup();
            Cell = Coordinates.INVALID_CELL;
            // This uses a different hit case from BoxTile, and unlike BoxTile this Setup does not
            // call SetTapTremble.
            SetHitCase(HitType.E);
            SetMoveType(MoveType.A);
            IsContentMatchable = false;
            
            SetTapSound("CottonTap");
            SetDestroySound("CottonDestroy");
            SetHitSound("CottonDestroy");
            
            // Level is set before UpdateLevelSprite, so the child sprites match the starting
            // level.
            Level = level;
            UpdateLevelSprite();

            View.SetSortingOrder(StageSortingOrder.OverlayGroup1);

            ContainTileRaw = tile;
            Animator       = EntityPool<TileAnimator>.Spawn(this);
            Fsm.Setup(this, State.Unplaced);

            //관련 조각 세팅 
            FragmentName.Add("CottonTileLv1Fragment");
            FragmentName.Add("CottonTileLv1Fragment");
            FragmentName.Add("CottonTileLv1Fragment");

            EndSetup();
        }

        /// <summary>
        /// 솜덩이 타일은 Deploy 될 수 없다.
        /// </summary>
        public override bool Deploy(PointI cell, PointI from, float initialVelocity, float initialTrip, DropAnimation.Option options = DropAnimation.Option.FadeIn)
        {
            // Only the drop-style overload with a start cell and velocity is refused. The
            // single-cell Deploy inherited from ContainableOverlayTile still places the cotton.
            Debug.LogWarning("CottonTile은 이 방법으로 배치할 수 없습니다.");
            return false;
        }


        public static CottonTile Spawn(Tile tile, int level = 1)
        {
            return EntityPool<CottonTile>.Spawn(level, tile);
        }

        public static void Despawn(CottonTile tile)
        {
            EntityPool<CottonTile>.Despawn(tile);
        }

        /// <summary>
        /// test와 같은 블록타일인가
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is CottonTile;
        }
        #endregion //IResettableEntity
        #endregion //IEntity
        /// <summary>
        /// Hides the held tile from GetContainTile unless seeThrough is passed.
        /// </summary>
        public override bool IsHidingContainTile()
        {
            return true;
        }

        /// <summary>
        /// The sprites build up as layers. Level 1 shows only Lv1, Level 2 shows Lv1 and Lv2, Level
        /// 3 shows all three, and Level 0 shows none.
        /// </summary>
        protected override void UpdateLevelSprite()
        {
            level1Sprite.SetActive(Level > 0);
            level2Sprite.SetActive(Level > 1);
            level3Sprite.SetActive(Level == 3);
        }
        #endregion //Core

        #region Service
        #endregion //Service

        #region Test
        #endregion //Test
    }
}
