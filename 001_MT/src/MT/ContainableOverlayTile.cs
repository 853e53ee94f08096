/*
 * Base for overlays that sit on a cell while holding one other tile in ContainTileRaw. Deploy and
 * Place move the held tile into the same cell and link the animators. Matching and same-kind
 * checks pass through to the held tile only when the matching flag or hit condition allows it.
 * When the overlay starts being destroyed, the held tile is put back on the grid at that cell.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 특정 타일을 담고 있는 특수 타일의 추상 클래스
    /// </summary>
    public abstract class ContainableOverlayTile : OverlayTile
    {
        #region Data
        /// <summary>
        /// 숨겨진 타일
        /// </summary>
        public Tile ContainTileRaw { get; protected set; }

        /// <summary>
        /// 포함된 타일까지 Match가 허용되는가?
        /// </summary>
        public bool IsContentMatchable { get; protected set; }
        #endregion //Data

        #region Core
        #region IEntity
        /// <summary>
        /// Runs the base cleanup before the state machine and animator are released. The animator
        /// was spawned in each subclass's Setup.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();
            Fsm.Cleanup(false);
            EntityPool<TileAnimator>.Despawn(ref Animator);
        }
        #endregion //IEntity
        #region LifeCycle
        /// <summary>
        /// If the base Deploy fails, the held tile is left untouched.
        /// </summary>
        public override bool Deploy(PointI cell)
        {
            if (!base.Deploy(cell))
                return false;

            if (ContainTileRaw != null)
            {
                // The overlay's animator forwards updates to the held tile's animator, so both
                // stay in step while they share the cell.
                Animator.UpdateReceiver = ContainTileRaw == null ? null : ContainTileRaw.Animator;
                ContainTileRaw.Place(cell);
            }

            return true;
        }

        /// <summary>
        /// Same linking as in Deploy, but for plain placement, which has no success result to
        /// check.
        /// </summary>
        public override void Place(PointI cell)
        {
            base.Place(cell);

            if (ContainTileRaw != null)
            {
                Animator.UpdateReceiver = ContainTileRaw == null ? null : ContainTileRaw.Animator;
                ContainTileRaw.Place(cell);
            }
        }
        #endregion //LifeCycle

        /// <summary>
        /// Needs both IsContentMatchable and the MatchWithIncludedTile condition. Even then it
        /// returns false while the overlay is dropping or holds nothing. Otherwise the answer comes
        /// from the held tile.
        /// </summary>
        public override bool IsMatchable(Tile tile)
        {
            if (IsContentMatchable && HasCondition(HitCondition.MatchWithIncludedTile))
            {
                if (CurrentState == State.Drop)
                {
                    return false;
                }
                if (ContainTileRaw == null)
                {
                    return false;
                }
                return ContainTileRaw.IsMatchable(tile);
            }
            return false;
        }

        /// <summary>
        /// Only with the CubeHitIncludedTile condition does this report the held tile's kind.
        /// Without it, or with nothing held, it returns false.
        /// </summary>
        public override bool IsSameKindOfTarget(Tile tile)
        {
            if (HasCondition(HitCondition.CubeHitIncludedTile))
            {
                return ContainTileRaw != null && ContainTileRaw.IsSameKindOfTarget(tile);
            }
            return false;
        }

        /// <summary>
        /// 포함하고 있는 타일을 숨겨야 하는가?
        /// </summary>
        public virtual bool IsHidingContainTile()
        {
            return false;
        }

        /// <summary>
        /// 나를 담고 있는 타일을 반환한다.
        /// </summary>
        /// <param name="recursive">true면, 연쇄적으로 들어있는 오버레이 타일까지 파고들어감</param>
        /// <param name="seeThrough">true면, IsHidingContainTile()의 값과 관계 없이 숨겨진 타일을 조회함</param>
        public Tile GetContainTile(bool recursive = true, bool seeThrough = false)
        {
            // A hiding overlay such as BoxTile or CottonTile returns null here unless seeThrough
            // asks for the held tile anyway.
            if (IsHidingContainTile() && !seeThrough)
                return null;

            // For nested overlays the loop goes down a level at a time. Each inner call uses the
            // default arguments, so an inner hiding overlay yields null, and because null is not a
            // ContainableOverlayTile the loop ends there.
            Tile res = ContainTileRaw;

            // 중첩으로 들어간 경우(예: BoxTile 안에 BoxTile)에는 또 파고들어간다.
            while (recursive && res is ContainableOverlayTile)
                res = ((ContainableOverlayTile)res).GetContainTile();

            // Returns null when nothing is held or when a hiding overlay stops the search.
            return res;
        }

        /// <summary>
        /// Does nothing for an empty overlay.
        /// </summary>
        protected override void OnDestroyedBegin()
        {
            if (ContainTileRaw != null)
            {
                // The cell is locked while the overlay gives up its occupancy and the held tile is
                // deployed into the same cell, and unlocked afterwards. With a complete
                // destruction, the freed tile is destroyed straight away as a Bomb with no
                // animation.
                Grid.Lock(Cell, this);
                Grid.Unoccupy(this);
                // 잠시 Idle상태로 있도록 한다.
                ContainTileRaw.Deploy(Cell);
                Grid.Unlock(Cell, this);

                if (DestroyingCompeletely)
                {
                    ContainTileRaw.Destroy(OrderEntity, DestroyType.Bomb, DestroyAnimation.None);
                }
            }
        }
        #endregion //Core
    }
}
