using System;
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 방해 타일 : 아이스크림 타일
    /// 
    /// - 타입 : 4
    /// - 이동타입 : 1
    /// - 타겟타입 : 0
    /// - 파괴타입 : 0
    /// </summary>
    public class IcecreamTile : Tile, IResettableEntity
    {
        [Injection] private StageData stageData;
        [Injection] private Grid grid;
        [Injection] private Gravity gravity;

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

            this.Cell = Coordinates.INVALID_CELL;
            
            this.SetHitCase(HitType.A);
            this.SetMoveType(MoveType.C);

            // Being invincible, the tile leaves the board through the vent exile in CheckOnVent.
            this.isInvincible = true;

            this.SetTapTremble(true);

            this.SetTapSound("IcecreamTap");

            this.View.SetSprite("Tile/icecream");
            this.View.SetSortingOrder(StageSortingOrder.Tile);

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
        #endregion


        #region method - handler

        [Handler]
        private void Handler(Grid.ActiveAreaChanged msg)
        {
            // A change of the active area can activate the vent cell under the tile, so the vent
            // is checked again.
            this.CheckOnVent();
        }

        [Handler]
        protected override void Handler(Grid.Unlocked msg)
        {
            base.Handler(msg);

            // Only a complete unlock of this tile's own cell triggers a vent check.
            if (msg.Completely && msg.Cell == this.Cell)
            {
                this.CheckOnVent();
            }
        }
        #endregion


        #region method - static
        
        /// <summary>
        /// 생성한다.
        /// </summary>
        public static IcecreamTile Spawn()
        {
            return EntityPool<IcecreamTile>.Spawn();
        }

        /// <summary>
        /// 해제한다.
        /// </summary>
        public static void Despawn(IcecreamTile tile)
        {
            EntityPool<IcecreamTile>.Despawn(tile);
        }
        #endregion


        #region method - handler

        /// <summary>
        /// 타일이 같은 종류인지 확인한다.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            return tile is IcecreamTile;
        }

        /// <summary>
        /// 배수구와 어느 정도 거리에 있는지 반환한다. 배치 불가 조건일 경우 0을 반환한다.
        /// </summary>
        public int GetPathCountToVent(PointI cell)
        {
            // The starting cell itself is never tested. The walk moves one step along gravity
            // before the first check.
            PointI currentCell = cell; 
            // This allows at most 29 steps. A vent two cells away along gravity returns 2, and a
            // vent 30 or more cells away returns 0.
            for (int i = 1; i < 30; i++)
            { 
                currentCell = this.gravity.GetGravityDir(currentCell);

                // BlockCell인 경우 fail 반환 (이후 더 나아갈 수 없음)
                if (this.stageData.IsBlocked(currentCell))
                    return 0;
            
                // Active Cell이 아닌 경우 fail 반환 (이후 더 나아갈 수 없음)
                if (this.grid.IsInsideActiveArea(currentCell) == false)
                    return 0;

                // vent cell인 경우, i번째 or 0번째에서 반환한다.
                if (this.stageData.VentCells.Contains(currentCell))
                    return i;
            }
            
            return 0;
        }

        /// <summary>
        /// 낙하 끝 상태로 들어갈 때 호출된다.
        /// </summary>
        protected override void OnDropEnd()
        {
            // The fall sound plays only when the tile did not just reach a vent. CheckOnVent plays
            // the reach sound instead.
            if (this.CheckOnVent() == false)
            {
                SoundModule.PlaySound("IcecreamFall");
            }
        }

        /// <summary>
        /// 스왑이 끝나고 호출된다.
        /// </summary>
        protected override void OnSwapped()
        {
            // A swap can move the tile onto a vent cell.
            this.CheckOnVent();
        }

        private bool CheckOnVent()
        {
            // A tile on an inactive cell is never exiled, even on a vent.
            if (this.grid.IsActive(this.Cell) == false)
            {
                return false;
            }

            if (this.stageData.VentCells.Contains(this.Cell))
            {
                // 이 타일을 의도적으로 파괴하는 상황은 만들지 않는다.
                this.Exile(this, Tile.DestroyAnimation.None);
                SoundModule.PlaySound("IcecreamReach");
                return true;
            }
            
            return false;
        }
        #endregion
    }
}
