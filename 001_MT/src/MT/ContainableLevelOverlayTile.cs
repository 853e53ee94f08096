using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 하나의 칸 위에 있는 컨테이너타일에 대한 클래스에 크기 변경기능을 추가한 추상클래스
    /// 
    /// 단계는 0-2이고, HP=Level이다. (lv1, lv2, lv3에 각각 2, 1, 0)
    /// 레벨>0일 때에는 칸에 채워진 타일은 Destroy가 아니라 Hit 되고만다.
    /// </summary>
    public abstract class ContainableLevelOverlayTile : ContainableOverlayTile
    {
        #region Data
        /// <summary>
        /// Remaining hits. Each Destroy that is not complete lowers it by one, and it never goes
        /// below zero.
        /// </summary>
        public int Level { get; protected set; }

        private string hitSound;
        #endregion //Data

        #region Core
        #region IEntity
        #region IResettableEntity
        protected override void OnSetup()
        {
            base.OnSetup();

            FixedDestoryAnimation = DestroyAnimation.Breakout;
            MultiSpriteTileView view = View as MultiSpriteTileView;
            if (view)
            {
                //Level에 맞춰서 활성화 되고 비활성화 됨
                view.ApplyNormal();
            }
        }

        protected override void OnCleanup()
        {
            // The instance is pooled, so the sound is cleared here. A later setup that never calls
            // SetHitSound stays silent, because PlayHitSound returns on null.
            hitSound = null;
            base.OnCleanup();
        }

        /// <summary>
        /// 레벨이 0 이상이면, 칸에 채워진 타일은 Destroy가 아니라 Hit 처리된다.
        /// </summary>
        public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            // 완전 파괴시에는 해당 타일을 파괴해버린다.
            if (DestroyingCompeletely)
                return base.Destroy(e, dType, anim, target, to);

            // 그렇지 않으면 레벨을 낮춰서 Destroy()가 일어나지 않도록 한다.
            if (0 < Level)
                Level -= 1;

            // 모양 변경
            UpdateLevelSprite();

            // Level has just been lowered. Example: level 2 is hit, becomes 1, trembles and
            // survives. The next hit makes it 0, and it falls through to base.Destroy.
            if (0 < Level)
            {
                Animator.PlayTremble();

                // This guard keeps LaunchFragment within the range of names added in Setup.
                if (Level <= FragmentName.Count)
                {
                    LaunchFragment(Level);
                }
                PlayHitSound();

                // StillAlive marks a hit rather than a removal; objective handlers such as
                // PinObjective and PuddingObjective skip these messages.
                Tile.Destroyed msg = new Destroyed();
                msg.OrderEntity = e;
                msg.StillAlive = true;
                msg.DestroyType = dType;
                Dispatch(msg);
                OnLevelDown();
                // Returning false tells the caller the tile is still on the board.
                return false;
            }

            return base.Destroy(e, dType, anim, target, to);
        }
        #endregion //IResettableEntity
        #endregion //IEntity
        protected virtual void UpdateLevelSprite()
        {
            var view = View as MultiSpriteTileView;
            if (view != null)
            {
                // The sprite index is Level minus one, but never below zero. Level 3 shows index
                // 2, and levels 1 and 0 both show index 0.
                view.ToggleActive(Mathf.Max(Level - 1, 0));
            }
        }

        protected virtual void OnLevelDown()
        {
        }

        protected void SetHitSound(string name)
        {
            hitSound = name;
        }

        protected void PlayHitSound()
        {
            if (hitSound == null)
            {
                return;
            }
            SoundModule.PlaySound(hitSound, 1f, 0f);
        }
        #endregion //Core

        #region Service
        #endregion //Service

        #region Test
        #endregion //Test
    }
}
