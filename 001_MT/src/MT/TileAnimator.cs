/*
 * Drives every animation on one tile. Each Play method builds a TileAnimation, and
 * ExecuteAnimation starts it and wakes the shared update chore. Each pass of that chore removes
 * finished animations and reports Completed to OverrideReceiver or the Tile. It then folds the
 * remaining channel values together, writes them to the TileView with OverrideScale applied to
 * scale, and optionally forwards them to UpdateReceiver. When the list empties, it sends
 * CompletedAll and then parks until the next animation resumes it.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
	public class TileAnimator : ResettableEntity<Tile>
	{
		/// <summary>
		/// Receives Completed and CompletedAll; when this is null, both go to the Tile.
		/// </summary>
		public object OverrideReceiver { get; set; }
		/// <summary>
		/// When set, gets an Updated message on each pass with the combined values, with scale
		/// taken before OverrideScale is applied.
		/// </summary>
		public object UpdateReceiver { get; set; }

		public class Completed : MessageBase
		{
			public TileAnimation Animation;
		}

		public class CompletedAll : MessageBase
		{
		}

		public class Updated : MessageBase
		{
			public TileView View;
			public Vector3 Offset;
			public Vector3 Scale;
			public Quaternion Rotation;
			public float Alpha;
			public Vector3 Color;
		}

		public Tile Tile { get; private set; }
		public TileView View { get { return this.Tile.View; } }

		[Managed]
		Chore updateChore;

		/// <summary>
		/// One instance of each message is reused for every dispatch, so its fields are overwritten
		/// by the next one.
		/// </summary>
		Completed completedMsg = new Completed();
		CompletedAll completedAllMsg = new CompletedAll();
		Updated updatedMsg = new Updated();

		List<TileAnimation> animations = new List<TileAnimation>();

		/// <summary>
		/// True while any listed animation is executing, and false for an empty list; finished
		/// animations stay listed until the update chore removes them.
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				foreach (var a in this.animations)
				{
					if (a.IsExecuting)
						return true;
				}

				return false;
			}
		}

		public float OverrideScale { get; set; }
        
        /// <summary>
        /// Resets the view's sprite channels and creates the update chore without starting it;
        /// ExecuteAnimation starts it later.
        /// </summary>
        protected override bool OnSetup(Tile tile)
		{
			this.Tile = tile;
			this.View.SpriteOffsetRaw = Vector3.zero;
			this.View.SpriteScale = Vector3.one;
			this.View.SpriteAlpha = 1;
			this.View.SpriteColor = Vector3.one;
			this.updateChore = Chore.Create(this.UpdateChore);
            this.OverrideScale = 1;
            return true;
		}

		/// <summary>
		/// Cancels and cleans up every animation and drops both receivers; the list is cleared only
		/// after the loop, so the loop never modifies it.
		/// </summary>
		protected override void OnCleanup()
		{
			foreach (var a in this.animations)
			{
				a.Cancel();
				a.CleanUp();
			}

			this.animations.Clear();
			this.OverrideReceiver = null;
			this.UpdateReceiver = null;
		}

		/// <summary>
		/// Mirrors another animator's view by copying its raw position and sprite channels. It
		/// applies this animator's own OverrideScale, because the message carries scale without the
		/// sender's.
		/// </summary>
		[Handler]
		private void Handler(Updated msg)
		{
			this.View.PositionRaw = msg.View.PositionRaw;
			this.View.SpriteOffsetRaw = msg.Offset;
			this.View.SpriteRotation = msg.Rotation;
			this.View.SpriteScale = msg.Scale * this.OverrideScale;
			this.View.SpriteAlpha = msg.Alpha;
			this.View.SpriteColor = msg.Color;
		}

		/// <summary>
		/// Runs while the entity is initialized and rebuilds the sprite values from neutral on
		/// every pass, so removed animations leave nothing behind.
		/// </summary>
		private IEnumerator UpdateChore()
		{
			while (this.IsInitialized == true)
			{
				var offset = Vector3.zero;
				var scale = Vector3.one;
				var rotation = Quaternion.identity;
				float alpha = 1;
				var color = Vector3.one;
                // This count is taken before any removals, so the end of the pass can tell a pass
                // that just emptied the list from one that found it empty.
                var playAnimationCount = this.animations.Count;
				for (var i = 0; i < this.animations.Count; ++i)
				{
					var animationChore = this.animations[i];
					// A finished or canceled animation is cleaned up, reported and removed, and i
					// is stepped back so the next element is not skipped. Its values are still
					// folded into this pass.
					if (animationChore.IsDone || animationChore.IsCanceled)
					{
                        animationChore.CleanUp();
						this.completedMsg.Animation = animationChore;
						yield return Exitable.DispatchTo(this.OverrideReceiver ?? this.Tile, this.completedMsg);
						this.animations.RemoveAt(i--);
					}

					// Example: offsets (0.1,0) and (0,0.2) sum to (0.1,0.2), and scales
					// (1.3,1.3,1) and (0.5,0.5,1) multiply per component to (0.65,0.65,1).
					if (animationChore.UseOffset)
					{
					offset += animationChore.Offset;
					}

					if (animationChore.UseScale)
					{
						scale.Scale(animationChore.Scale);
					}

					if (animationChore.UseRotation)
					{
						rotation *= animationChore.Rotation;
					}

					if (animationChore.UseAlpha)
					{
						alpha *= animationChore.Alpha;
					}

					if (animationChore.UseColor)
					{
						color.Scale(animationChore.Color);
					}
				}

				if (this.View)
				{
					this.View.SpriteOffsetRaw = offset;
					this.View.SpriteRotation = rotation;
					this.View.SpriteScale = scale * this.OverrideScale;
					this.View.SpriteAlpha = alpha;
					this.View.SpriteColor = color;

					if (this.UpdateReceiver != null)
					{
						this.updatedMsg.View = this.View;
						this.updatedMsg.Offset = offset;
						this.updatedMsg.Rotation = rotation;
						this.updatedMsg.Scale = scale;
						this.updatedMsg.Alpha = alpha;
						this.updatedMsg.Color = color;
						this.updatedMsg.DispatchTo(this.UpdateReceiver);
					}
				}

				// When a pass empties the list, CompletedAll is sent and the loop runs once more.
				// That next pass finds the count zero from the start, writes neutral values to the
				// view, and parks on WaitFor.Resume until ExecuteAnimation resumes it.
				if (this.animations.Count == 0)
				{
                    if(playAnimationCount > 0)
                    {
                    yield return Exitable.DispatchTo(this.OverrideReceiver ?? this.Tile, this.completedAllMsg);
                    }
                    else
                    {
                        yield return WaitFor.Resume();
                    }
				}
				else
				{
					yield return WaitFor.Update();
				}
			}
		}

		public void PlayRecommend(PointI dir)
		{
            var animation = new RecommendingAnimation(Coordinates.CellToWorld(dir, 0) * 0.15f);
			this.ExecuteAnimation(animation);
		}

		public void StopRecommend()
		{
			this.StopLoop<RecommendingAnimation>();
		}

		/// <summary>
		/// When isUpper is set, the tile is drawn above its partner. It is then moved to its new
		/// raw position, and SwapAnimation slides the sprite in from the old one.
		/// </summary>
		public void PlaySwap(Vector3 to, bool isUpper)
		{
			this.View.SetSortingOrder(isUpper ? StageSortingOrder.OperationTileUpper : StageSortingOrder.OperationTile);
			var pos = this.ApplyPosition(to);
			var animation = new SwapAnimation(pos, to, isUpper);
			this.ExecuteAnimation(animation);
		}

		public void PlaySwapFail(Vector3 to, Vector3 toPos, bool isUpper)
		{
			this.View.SetSortingOrder(isUpper ? StageSortingOrder.OperationTileUpper : StageSortingOrder.OperationTile);
			var animation = new SwapFailAnimation(to, toPos, isUpper);
			this.ExecuteAnimation(animation);
		}

		public void PlayDrop(Vector3 to, float initialVelocity, float initialTrip, DropAnimation.Option options = DropAnimation.Option.None)
		{
			var pos = this.ApplyPosition(to);
			var animation = new DropAnimation(pos, initialVelocity, initialTrip, options);
			this.ExecuteAnimation(animation);
		}

		public void PlayMoveFail(Vector3 to)
		{
			var animation = new MoveFailAnimation(to);
			this.ExecuteAnimation(animation);
		}

		public void PlayLanding(Vector3 to)
		{
			var animation = new LandingAnimation(to);
			this.ExecuteAnimation(animation);
		}

		public void PlayRelocating(Vector3 pos)
		{
			var positionRaw = this.ApplyPosition(pos);
			var animation = new RelocatingAnimation(positionRaw);
			this.ExecuteAnimation(animation);
		}

		public void PlayPopIn()
		{
			var animation = new PopInAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayFadeIn(bool useScale)
		{
			var animation = new FadeInAnimation(useScale);
			this.ExecuteAnimation(animation);
		}

		public void PlayFadeOut(bool useScale, float delay = 0f)
		{
			var animation = new FadeOutAnimation(useScale, delay);
			this.ExecuteAnimation(animation);
		}

		public void PlayShuffleFadeIn()
		{
			var animation = new ShuffleFadeInAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayShuffleFadeOut()
		{
			var animation = new ShuffleFadeOutAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayFocusOut(Vector3 to, Vector3 pos, bool playFx = false)
		{
			var animation = new FocusOutAnimation(to, pos, playFx);
			this.ExecuteAnimation(animation);
		}

		public void PlayBounceOut(Vector3 to)
		{
			var animation = new BounceOutAnimation(to);
			this.ExecuteAnimation(animation);
		}

		public void PlayBombOut()
		{
			var animation = new BombOutAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayTremble()
		{
			var animation = new TrembleAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayTrembleInfinity()
		{
			var animation = new TrembleInfinityAnimation();
			this.ExecuteAnimation(animation);
		}

        public void PlayTapTremble(bool playLastPlayedIndex = false)
        {
            var animation = new TapTrembleAnimation(playLastPlayedIndex);
            this.ExecuteAnimation(animation);
        }

		public void PlayBreakout()
		{
			var animation = new BreakoutAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayBreakout2(float trembleTime, float trembleScale, float breakoutTime, float breakoutScale)
		{
			var animation = new BreakoutAnimation2(trembleTime, trembleScale, breakoutTime, breakoutScale);
			this.ExecuteAnimation(animation);
		}

		public void PlayCrack()
		{
			var animation = new CrackAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayFlyAway(Vector3 to)
		{
			var animation = new FlyAwayAnimation(to);
			this.ExecuteAnimation(animation);
		}

		public void PlayBeforeExplosion()
		{
			var animation = new BeforeExplosionAnimation();
			this.ExecuteAnimation(animation);
		}

		public void StopBeforeExplosion()
		{
			this.StopLoop<BeforeExplosionAnimation>();
		}

		/// <summary>
		/// A tile that is not swapable gets a shorter and quicker pull: the defaults 0.6 and 0.8
		/// become 0.24 and 0.32.
		/// </summary>
		public void PlayPull(Vector3 to, float distance = 0.6f, float duration = 0.8f)
		{
			if(this.Tile.IsSwapable() == false)
			{
				distance *= 0.4f;
				duration *= 0.4f;
			}

			var animation = new PullAnimation(to, distance, duration);
			this.ExecuteAnimation(animation);
		}

		/// <summary>
		/// An existing TiltAnimation is retargeted through Tilt instead of a second one being
		/// stacked; only the first match is used.
		/// </summary>
		public void PlayTilt(float angle)
		{
			var animation = this.animations.FirstOrDefault(anim => anim is TiltAnimation) as TiltAnimation;
			if (animation != null)
			{
				animation.Tilt(angle);
			}
			else
			{
				animation = new TiltAnimation(angle);
				this.ExecuteAnimation(animation);
			}
		}
		
		public void PlayPortalIn(PointI dir)
		{
			var animation = new PortalInAnimation(dir);
			this.ExecuteAnimation(animation);
		}

		public void PlayPortalOut()
		{
			var animation = new PortalOutAnimation();
			this.ExecuteAnimation(animation);
		}

		public void PlayBreathing(Vector3 targetScale, float speed)
		{
			var animation = new BreathingAnimation(targetScale, speed);
			this.ExecuteAnimation(animation);
		}

		public void PlayFluttering(float length, float interval)
		{
			var animation = new FlutteringAnimation(length, interval);
			this.ExecuteAnimation(animation);
		}

		public void PlaySnooping(float angle, float length, float interval)
		{
			var animation = new SnoopingAnimation(angle, length, interval);
			this.ExecuteAnimation(animation);
		}

		public void PlayWave(PointI dir)
		{
			var animation = new WaveAnimation(dir);
			this.ExecuteAnimation(animation);
		}

		/// <summary>
		/// Cancels everything and resets the view's offset, scale and alpha at once. The canceled
		/// animations are removed, with Completed sent for each, on the next update pass.
		/// </summary>
		public void StopAll()
		{
			foreach (var a in this.animations)
			{
				a.Cancel();
			}

			this.View.SpriteOffsetRaw = Vector3.zero;
			this.View.SpriteScale = Vector3.one;
			this.View.SpriteAlpha = 1;
		}

		/// <summary>
		/// Calls Stop on every animation of type T. StopAllLoop passes LoopAnimation, so every loop
		/// type matches, while animations not derived from it are left running.
		/// </summary>
		public void StopLoop<T>() where T : LoopAnimation
		{
			foreach (var a in this.animations)
			{
				var loop = a as T;
				if (loop != null)
				{
					loop.Stop();
				}
			}
		}

		public void StopAllLoop()
		{
			this.StopLoop<LoopAnimation>();
		}

		/// <summary>
		/// Returns the first listed animation of type T, finished ones not yet removed included, or
		/// null when there is none.
		/// </summary>
		public T Find<T>() where T : TileAnimation
		{
			foreach(var a in this.animations)
			{
				var animation = a as T;
				if(animation != null)
				{
					return animation;
				}
			}

			return default(T);
		}

		/// <summary>
		/// Only an animation whose Execute returns true is listed. The update chore is then started
		/// on first use, or resumed if it is parked waiting for a resume.
		/// </summary>
		private void ExecuteAnimation(TileAnimation chore)
		{
			if (chore.Execute() == true)
			{
				this.animations.Add(chore);
				if (this.updateChore.IsExecuting == false)
				{
					this.updateChore.Execute();
				}
				else if (this.updateChore.IsWaitingForResume())
				{
					this.updateChore.Resume();
				}
			}
		}
        
        /// <summary>
        /// Moves the view's raw position to pos and adds the old-minus-new difference to the sprite
        /// offset, so the sprite stays where it was. The difference is returned as the starting
        /// offset; for example, raw (1,0) and pos (2,0) give (-1,0).
        /// </summary>
        private Vector3 ApplyPosition(Vector3 pos)
        {
            var from = this.View.PositionRaw - pos;
            this.View.PositionRaw = pos;
            this.View.SpriteOffsetRaw += from;
            return from;
        }
	}
}
