/*
 * Defines a coloured gift box tile that matches like a ColorTile of the same colour. It shows an
 * idle effect only while its cell is neither a muffler cell nor outside the grid's active area.
 * The effect logic starts when the box receives its own Tile.Deployed message. After that, stage
 * stabilisation and active-area changes re-run CheckFx, which starts or stops the effect when
 * availability changes. OnCleanup stops the effect and clears both flags, so a pooled box waits
 * for its next deployment again.
 */
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 일반 타일 : 색상 선물상자 타일
    /// 
    /// - 타입 : 7
    /// - 이동타입 : 1
    /// - 타겟타입 : 1
    /// - 파괴타입 : 1
    /// </summary>
    public class GiftBoxTile : Tile, IResettableEntity<TileColor>
    {
        /// <summary>
        /// Queried for muffler cells, where the effect is not shown.
        /// </summary>
        [Injection] private Muffler muffler;

        /// <summary>
        /// Handle to the spawned idle effect, attached to the view's sprite; null when none exists.
        /// </summary>
        private FXPlayer idleFx;

        /// <summary>
        /// 타일 색상
        /// </summary>
        public TileColor TileColor { get; private set; }

        /// <summary>
        /// Stays false until this box is deployed; the Stabled and ActiveAreaChanged handlers do
        /// nothing before then.
        /// </summary>
        private bool isFxInitialized = false;
        /// <summary>
        /// Records that the effect was requested. It is set even when PlayIdleFx spawns nothing
        /// because the Scouter is active.
        /// </summary>
        private bool isFxPlaying = false;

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

            this.SetTapTremble(true);
            this.SetTapSound("BoxTap");
            this.SetDestroySound("BoxDestroy");
            this.TileColor = tileColor;
            this.View.SetSprite("Tile/GiftBox_" + tileColor.ToString());
            this.View.SetSortingOrder(StageSortingOrder.Tile);
            
            this.Animator = EntityPool<TileAnimator>.Spawn(this);

            this.Fsm.Setup(this, State.Unplaced);
            // Destruction animation is fixed to Manual for this box.
            this.FixedDestoryAnimation = DestroyAnimation.Manual;

            this.EndSetup();
        }

        /// <summary>
        /// 정리될 때 호출한다.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();

            this.StopIdleFx();
            this.isFxInitialized = false;
            this.isFxPlaying = false;

            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
        }
        #endregion


        #region method - handler
        
        [Handler]
        private void Handler(Stage.Stabled msg)
        {
            if (!this.isFxInitialized)
                return;

            this.CheckFx();
        }

        [Handler]
        private void Handler(Tile.Deployed msg)
        {
            // Deployed messages arrive for every tile. The check on msg.Tile limits initialisation
            // to this box, and the flag makes it happen once per setup.
            if (!this.isFxInitialized && msg.Tile == this)
            {
                this.isFxInitialized = true;
                this.CheckFx();
            }
        }
        
        [Handler]
        private void Handler(Grid.ActiveAreaChanged msg)
        {
            if (!this.isFxInitialized)
                return;

            this.CheckFx();
        }

        #endregion


        #region method - static

        /// <summary>
        /// 생성한다.
        /// </summary>
        public static GiftBoxTile Spawn(TileColor tileColor)
        {
            return EntityPool<GiftBoxTile>.Spawn(tileColor);
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(GiftBoxTile giftBoxTile)
        {
            EntityPool<GiftBoxTile>.Despawn(giftBoxTile);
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
            ColorTile colorTile = tile as ColorTile;

            if (colorTile != null)
            {
                // ColorTile and GiftBoxTile of equal colour count as the same kind, mirroring
                // ColorTile's own check.
                return colorTile.TileColor == this.TileColor;
            }

            GiftBoxTile giftBoxTile = tile as GiftBoxTile;

            if (giftBoxTile != null)
            {
                return giftBoxTile.TileColor == this.TileColor;
            }

            return false;
        }

        /// <summary>
        /// 낙하 끝 상태로 들어갈 때 호출된다.
        /// </summary>
        protected override void OnDropEnd()
        {
            SoundModule.PlaySound("ElementFall");
        }

        private void StopIdleFx()
        {
            if (this.idleFx != null)
            {
                // The field is nulled after despawning, so a second call finds nothing and does
                // nothing.
                FXPlayer.Despawn(this.idleFx);
                this.idleFx = null;
            }
        }
        
        private void PlayIdleFx()
        {
            if (Scouter.IsActive() == false)
            {
                // Spawned at the origin and then added to the view's sprite with a local offset,
                // so the effect follows the box.
                this.idleFx = FXPlayer.Spawn("FX/Prefab/Fx_magic_hat_idle_01", Vector3.zero, "2DRoot");
                this.View.AddToSprite(this.idleFx.Fx);
                this.idleFx.Fx.localPosition = new Vector3 (0f, -0.39f, 0f);
                this.idleFx.Run();
            }
        }

        private void CheckFx()
        {
            // Only a change in availability acts: a playing effect that is no longer available
            // stops, an available one that is not playing starts, and anything else is left alone.
            if (this.isFxPlaying && !this.IsFxAvailable())
            {
                this.StopIdleFx();
                this.isFxPlaying = false;
            }
            else if (!this.isFxPlaying && this.IsFxAvailable())
            {
                this.isFxPlaying = true;
                this.PlayIdleFx();
            }
        }

        /// <summary>
        /// Example: a box whose active cell becomes a muffler cell gets false here, so the next
        /// CheckFx stops its effect.
        /// </summary>
        private bool IsFxAvailable()
        {
            // 음표
            if (this.muffler.IsMufflerCell(this.Cell))
                return false;

            // 비활성 셀
            if (!this.Grid.IsInsideActiveArea(this.Cell))
                return false;

            return true;
        }
        #endregion
    }
}
