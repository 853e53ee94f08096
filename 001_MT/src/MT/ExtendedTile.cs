using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 확장의 기본이 되는 타일
    /// </summary>
    public abstract class ExtendedTile : LevelTile
    {
        #region method - public

        /// <summary>
        /// 배치한다.
        /// </summary>
        public sealed override bool Deploy(PointI cell, PointI from, float initialVelocity, float initialTip, DropAnimation.Option options = DropAnimation.Option.FadeIn)
        {
            // This overload is sealed, so no subclass can drop an extended tile in from another
            // cell. It always logs a warning and places nothing.
            UnityEngine.Debug.LogWarning("Extended Tile은 이 방법으로 배치할 수 없습니다.");
            // Callers must treat false as no placement. The sealed overrides below also keep every
            // subclass from dropping, swapping or matching.
            return false;
        }
        #endregion
        
        
        #region method - handler

        /// <summary>
        /// 낙하를 시도한다.
        /// </summary>
        protected sealed override bool TryToDrop()
        {
            // 되지 않는다.
            return false;
        }

        /// <summary>
        /// Swap 가능한 타일인지 확인한다.
        /// </summary>
        public sealed override bool IsSwapable()
        {
            // 되지 않는다.
            return false;
        }
        
        /// <summary>
        /// 낙하 가능한 타일인지 확인한다.
        /// </summary>
        public sealed override bool IsDroppable()
        {
            // 아니다.
            return false;
        }

        /// <summary>
        /// 매칭 관점에서 타일이 우리 타일인지 확인한다.
        /// </summary>
        public sealed override bool IsMatchable(Tile tile)
        {
            // 되지 않는다.
            return false;
        }
        #endregion
    }
}
