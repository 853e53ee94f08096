/*
 * Base for tiles that have a level. Each destroy request that is not complete takes one level off,
 * and the tile only really dies once the level reaches 0. While levels remain, it trembles, may
 * launch a fragment, plays its hit sound, dispatches a Destroyed message marked StillAlive and
 * calls OnLevelDown for subclasses.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 레벨을 가지는 타일
    /// </summary>
    public abstract class LevelTile : Tile
    {
        #region property

        private string hitSound;

        #endregion


        #region method - public
        
        /// <summary>
        /// 레벨
        /// </summary>
        public int Level { get; protected set; }

        /// <summary>
        /// 설정한다.
        /// </summary>
        protected override void OnSetup()
        {
            base.OnSetup();

            // Default destroy animation for levelled tiles, set before the subclass Setup
            // continues.
            this.FixedDestoryAnimation = DestroyAnimation.Fade;
            
            MultiSpriteTileView multiSpriteTileView = this.View as MultiSpriteTileView;
            if (multiSpriteTileView != null)
            {
                multiSpriteTileView.ApplyNormal();
            }
        }

        /// <summary>
        /// 정리될 때 호출된다.
        /// </summary>
        protected override void OnCleanup()
        {
            base.OnCleanup();

            this.hitSound = null;

            this.Fsm.Cleanup();
            EntityPool<TileAnimator>.Despawn(ref this.Animator);
        }

        #endregion
        
        #region method - handler

        /// <summary>
        /// 느슨한 파괴를 시도한다.
        /// </summary>
        public override bool Destroy(EntityBase e, DestroyType dType, DestroyAnimation anim, PointI target, PointI to)
        {
            // A complete destroy skips the level logic entirely.
            if (this.DestroyingCompeletely)
            {
                return base.Destroy(e, dType, anim, target, to);
            }

            // Example: level 2 drops to 1, the sprite index becomes 0, and the tile survives with
            // false returned. From level 1 it drops to 0 and falls through to the base destroy. A
            // level already at 0 stays 0.
            if (0 < this.Level)
                --this.Level;

            this.UpdateLevelSprite();
            
            if (0 < this.Level)
            {
                this.DestroyOrExileCell = to;
                this.Animator.PlayTremble();

                if (this.Level <= this.FragmentName.Count)
                {
                    this.LaunchFragment(this.Level);
                }
                
                this.PlayHitSound();

                var msg = new Tile.Destroyed();
                msg.OrderEntity = e;
                msg.StillAlive = true;
                msg.DestroyCell = DestroyOrExileCell;
                msg.DestroyType = dType;
                this.Dispatch(msg);
                
                this.OnLevelDown();
                // False is returned because the tile survives this hit.
                return false;
            }
            
            return base.Destroy(e, dType, anim, target, to);
        }
        #endregion

        
        protected virtual void UpdateLevelSprite()
        {
            MultiSpriteTileView multiSpriteTileView = this.View as MultiSpriteTileView;
            if (multiSpriteTileView != null)
            {
                // Level 3 shows sprite index 2, while levels 1 and 0 both show index 0.
                multiSpriteTileView.ToggleActive(Mathf.Max(this.Level - 1, 0));
            }
        }

        protected virtual void OnLevelDown()
        {
            
        }

        protected void SetHitSound(string name)
        {
            this.hitSound = name;
        }

        protected void PlayHitSound()
        {
            // Without a prior SetHitSound, no sound plays.
            if (this.hitSound == null)
                return;
            
            SoundModule.PlaySound(this.hitSound);
        }
    }
}
