using System.Linq;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 일반 타일 : 색상 타일
    /// 
    /// - 타입 : 1
    /// - 이동타입 : 1
    /// - 타겟타입 : 1
    /// - 파괴타입 : 1
    /// </summary>
    public class ColorTile : Tile, IResettableEntity<TileColor>
    {
        /// <summary>
        /// 타일 색상
        /// </summary>
        public TileColor TileColor { get; private set; }

        [PrefabPool("Stage/TileView", "2DRoot/Stage")]
        public override TileView View { get; protected set; }


        #region method - public
        
        /// <summary>
        /// 설정한다.
        /// </summary>
        public void Setup(TileColor tileColor)
        {
            this.BeginSetup();
            this.OnSetup();

            this.Cell = Coordinates.INVALID_CELL;
            
            this.SetHitCase(HitType.B);
            this.SetMoveType(MoveType.C);

            this.SetTapSound("ElementTap");

            // The colour is stored before the sprite is set, so matching and display use the same
            // value.
            this.TileColor = tileColor;
            this.View.SetSprite(tileColor);
            this.View.SetSortingOrder(StageSortingOrder.Tile);
            
            this.Animator = EntityPool<TileAnimator>.Spawn(this);
            // This is set after Spawn because the animator only exists from that point on.
            this.Animator.OverrideScale = 0.95f;

            this.Fsm.Setup(this, State.Unplaced);
            
            this.EndSetup();
        }

        /// <summary>
        /// 정리될 때 호출한다.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();
            
            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
        }
        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static ColorTile Spawn(TileColor tileColor)
        {
            return EntityPool<ColorTile>.Spawn(tileColor);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(ColorTile colorTile)
        {
            EntityPool<ColorTile>.Despawn(colorTile);
        }
        #endregion


        #region method - handler
        
        /// <summary>
        /// 매칭 관점에서 타일이 우리 타일인지 확인한다.
        /// </summary>
        public override bool IsMatchable(Tile tile)
        {
            // 낙하 중에는 매칭되지 않는다.
            if (this.CurrentState == State.Drop)
            {
                // Only this tile's own Drop state is checked. The other tile may still be falling.
                return false;
            }

            // 만약 얼음 타일이 얼음을 머금고 있다면
            IceTile iceTile = tile as IceTile;

            // 같은 종류일 때 혹은 머금은 얼음의 색이 같을 때
            return this.IsSameKindOfTarget(tile) || (iceTile != null && iceTile.ContainsColorTile(this.TileColor));
        }

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            // A colour tile and a gift box of the same colour count as one kind, the same as in
            // GiftBoxTile. For example, red with a red gift box gives true, and red with blue
            // gives false.
            ColorTile colorTile = tile as ColorTile;

            if (colorTile != null)
            {
                return colorTile.TileColor == this.TileColor;
            }

            GiftBoxTile giftBoxTile = tile as GiftBoxTile;

            if (giftBoxTile != null)
            {
                return giftBoxTile.TileColor == this.TileColor;
            }
            
            // Any other tile type, and null, is not the same kind.
            return false;
        }

        /// <summary>
        /// 낙하 끝 상태로 들어갈 때 호출된다.
        /// </summary>
        protected override void OnDropEnd()
        {
            SoundModule.PlaySound("ElementFall");
        }

        /// <summary>
        /// 수집 대상의 타일인지 확인한다.
        /// </summary>
        protected override bool IsCollectingTile()
        {
            // 순회 
            foreach (Objective objective in EntitySystem.Enumerable<Objective>())
            {
                // This returns true at the first ColorObjective that is collecting this tile. With
                // no objectives it returns false.
                var colorObjective = objective as ColorObjective;
                
                // 타일 색상 목표라면
                if (colorObjective != null)
                {
                    // 수집 중인 타일인가?
                    if (colorObjective.IsCollectingTile(this))
                    {
                        // 그렇다.
                        return true;
                    }
                }
            }

            // 아니다.
            return false;
        }
        #endregion
    }
}
