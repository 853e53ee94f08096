/*
 * Wraps the Google Mobile Ads interstitial and rewarded-video APIs as two resettable entities that
 * turn SDK events into queued messages. Callers request a unit id, wait for a LoadFinished
 * message, then call Show or ShowVideo. Each SDK callback updates the entity's loading flags
 * before it dispatches its message. InterstitialAd builds a fresh SDK ad object for every request
 * and tears it down on close or cleanup. RewardBasedVideoAd subscribes once to the SDK's shared
 * instance during setup and reuses it. Both take their AdRequest from the injected AdMobModule.
 */
using System.Diagnostics;
using GoogleMobileAds.Api;
using System;
using UnityEngine;

namespace Melvezo
{
	public class InterstitialAd : ResettableEntity
	{
		[Injection]
		private AdMobModule adMobModule;

		private GoogleMobileAds.Api.InterstitialAd interstitial;

		public string UnitId { get; private set; }
		public bool IsLoadinginterstitial { get; private set; }
		/// <summary>
		/// Show sets this and Clear clears it, so Request can replace an ad that was shown but
		/// whose object still reports loaded.
		/// </summary>
		public bool IsUsed { get; private set; }

		public bool IsLoaded
		{
			get
			{
				return interstitial != null && interstitial.IsLoaded();
			}
		}

		#region Callback for entity

		protected override bool OnSetup()
		{
			return true;
		}

		/// <summary>
		/// Cleanup tears down the SDK ad the same way a close does, so no handlers stay attached to
		/// a destroyed object.
		/// </summary>
		protected override void OnCleanup()
		{
			Clear();
		}

		#endregion

		#region Callback of Ad

		void OnInterstitialLoaded(object sender, EventArgs e)
		{
			IsLoadinginterstitial = false;

			var finished = new LoadFinished
			{
				Success = true
			};

			finished.EnqueueDispatch();
		}

		void OnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs e)
		{
			IsLoadinginterstitial = false;

			var finished = new LoadFinished
			{
				Success = false,
				Message = e.Message
			};

			finished.EnqueueDispatch();
		}

		private void OnInterstitialClosed(object sender, EventArgs e)
		{
			new InterstitialClosed().EnqueueDispatch();
			// Clear runs after the message is queued, so the next Request starts from an empty
			// state and builds a new SDK object.
			Clear();
		}

		#endregion

		/// <summary>
		/// Returns early only when the same unit id is loading or loaded and not yet shown. Every
		/// other case, including the same id after Show, falls through and rebuilds the ad. For
		/// example, calling Request("a") while "a" is loading returns true and starts no new load.
		/// Calling Request("b") after that queues a failed LoadFinished for the pending load and
		/// starts "b".
		/// </summary>
		public bool Request(string unitId)
		{
			// If already exists.
			if (UnitId == unitId && (IsLoadinginterstitial || IsLoaded))
			{
				// If already loaded.
				if (!IsUsed)
				{
					return true;
				}
			}

			// If already processing.
			if (IsLoadinginterstitial)
			{
				// Interrupted.
				var finished = new LoadFinished
				{
					Success = false,
					Message = "Canceled to load another ad."
				};

				// The pending load is reported as failed because Create unsubscribes from the old
				// object, so that load's own result never reaches this entity.
				finished.EnqueueDispatch();
			}

			this.Create(unitId);

			// Request.
			IsLoadinginterstitial = true;
			AdRequest request = adMobModule.BuildRequest();
			interstitial.LoadAd(request);

			return true;
		}

		/// <summary>
		/// Returns false without showing when no ad object exists or the ad has not finished
		/// loading; a successful show marks the ad as used.
		/// </summary>
		public bool Show()
		{
			if (this.interstitial == null)
			{
				UnityEngine.Debug.LogError("Interstitial is null");
				return false;
			}

			if (!this.interstitial.IsLoaded())
			{
				UnityEngine.Debug.Log("Interstitial is not ready yet");
				return false;
			}

			this.interstitial.Show();
			this.IsUsed = true;
			return true;
		}

		private void Create(string unitId)
		{
			// Clearing first removes the previous object's handlers and destroys it before the new
			// object replaces it.
			this.Clear();

			this.UnitId = unitId;

			// Create callbacks.
			this.interstitial = new GoogleMobileAds.Api.InterstitialAd(unitId);
			this.interstitial.OnAdLoaded += this.OnInterstitialLoaded;
			this.interstitial.OnAdFailedToLoad += this.OnInterstitialFailedToLoad;
			this.interstitial.OnAdClosed += this.OnInterstitialClosed;
		}

		private void Clear()
		{
			if (this.interstitial != null)
			{
				this.interstitial.OnAdLoaded -= this.OnInterstitialLoaded;
				this.interstitial.OnAdFailedToLoad -= this.OnInterstitialFailedToLoad;
				this.interstitial.OnAdClosed -= this.OnInterstitialClosed;
				this.interstitial.Destroy();
				this.interstitial = null;
			}

			this.UnitId = null;
			this.IsLoadinginterstitial = false;
			this.IsUsed = false;
		}

		#region Message

		public class LoadFinished : MessageBase
		{
			public bool Success;
			public string Message;
		}

		public class InterstitialClosed : MessageBase
		{
		}

		#endregion
	}

	public class RewardBasedVideoAd : ResettableEntity
	{
		[Injection]
		private AdMobModule adMobModule;

		private GoogleMobileAds.Api.RewardBasedVideoAd rewardBasedVideo;

		/// <summary>
		/// Times each load from RequestVideo to the load or failure callback, or to its
		/// cancellation; the result is carried in LoadFinished.Elapsed.
		/// </summary>
		private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

		public string UnitId { get; private set; }
		public bool IsLoadingRewardBasedVideo { get; private set; }
		public bool IsRewarded { get; private set; }

		public bool IsLoaded
		{
			get
			{
				return rewardBasedVideo != null && rewardBasedVideo.IsLoaded();
			}
		}

		#region Callback for entity

		protected override bool OnSetup()
		{
			// Only one instance may set up, because every instance subscribes to the same shared
			// SDK object and each one would dispatch its own copy of every message.
			if (EntitySystem.Get<RewardBasedVideoAd>() != null)
			{
				UnityEngine.Debug.LogError("Another RewardBasedVideoAd instance already exists.");
				return false;
			}

			this.UnitId = null;
			this.IsLoadingRewardBasedVideo = false;
			this.IsRewarded = false;
			rewardBasedVideo = GoogleMobileAds.Api.RewardBasedVideoAd.Instance;
			rewardBasedVideo.OnAdLoaded += this.OnRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad += this.OnRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdRewarded += this.OnRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += this.OnRewardBasedVideoClosed;

			return true;
		}

		protected override void OnCleanup()
		{
			if (rewardBasedVideo != null)
			{
				rewardBasedVideo.OnAdLoaded -= this.OnRewardBasedVideoLoaded;
				rewardBasedVideo.OnAdFailedToLoad -= this.OnRewardBasedVideoFailedToLoad;
				rewardBasedVideo.OnAdRewarded -= this.OnRewardBasedVideoRewarded;
				rewardBasedVideo.OnAdClosed -= this.OnRewardBasedVideoClosed;
				// This only detaches the handlers; the shared SDK instance itself is not
				// destroyed.
				rewardBasedVideo = null;
			}
		}

		#endregion

		#region Callback of RewardBasedVideo

		void OnRewardBasedVideoLoaded(object sender, EventArgs e)
		{
			stopwatch.Stop();

			IsLoadingRewardBasedVideo = false;

			var finished = new LoadFinished
			{
				UnitId = this.UnitId,
				Success = true,
				Elapsed = stopwatch.Elapsed
			};

			finished.EnqueueDispatch();
		}

		void OnRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs e)
		{
			stopwatch.Stop();

			IsLoadingRewardBasedVideo = false;

			var finished = new LoadFinished
			{
				UnitId = this.UnitId,
				Success = false,
				Message = e.Message,
				Elapsed = stopwatch.Elapsed
			};

			finished.EnqueueDispatch();
		}

		private void OnRewardBasedVideoRewarded(object sender, Reward e)
		{
			var finished = new VideoFinished
			{
				Rewarded = true,
				Reward = e
			};

			finished.EnqueueDispatch();

			// IsRewarded is set after the reward message is queued, so the later close callback
			// skips its unrewarded VideoFinished.
			IsRewarded = true;
		}

		private void OnRewardBasedVideoClosed(object sender, EventArgs e)
		{
			// When the reward event comes before the close, the close sends no VideoFinished of
			// its own; otherwise it sends one with Rewarded set to false. Either way, one
			// VideoFinished is queued before VideoClosed.
			if (!this.IsRewarded)
			{
				var finished = new VideoFinished
				{
					Rewarded = false
				};

				finished.EnqueueDispatch();
			}

			new VideoClosed().EnqueueDispatch();
		}

		#endregion

		#region Class by user

		/// <summary>
		/// There is no used check here, unlike InterstitialAd. If the same unit id is loading or
		/// loaded, the method returns true without starting a new load. A different id resets
		/// IsRewarded and loads through the shared SDK object.
		/// </summary>
		public bool RequestVideo(string unitId)
		{
			// If already exists.
			if (this.UnitId == unitId && (IsLoadingRewardBasedVideo || this.IsLoaded))
			{
				// Already loaded.
				return true;
			}

			// If already processing.
			if (IsLoadingRewardBasedVideo)
			{
				// Interrupted for another.
				stopwatch.Stop();

				var finished = new LoadFinished
				{
					UnitId = UnitId,
					Success = false,
					Message = "Canceled to load another ad.",
					Elapsed = stopwatch.Elapsed
				};

				finished.EnqueueDispatch();
			}

			this.UnitId = unitId;

			// Request.
			IsLoadingRewardBasedVideo = true;
			IsRewarded = false;
			AdRequest request = adMobModule.BuildRequest();
			rewardBasedVideo.LoadAd(request, unitId);

			stopwatch.Reset();
			stopwatch.Start();

			return true;
		}

		/// <summary>
		/// IsRewarded is left unchanged here; only the next RequestVideo clears it.
		/// </summary>
		public bool ShowVideo()
		{
			if (this.rewardBasedVideo == null)
			{
				UnityEngine.Debug.LogError("Reward based video is null");
				return false;
			}

			if (!this.rewardBasedVideo.IsLoaded())
			{
				UnityEngine.Debug.Log("Reward based video is not ready yet");
				return false;
			}

			this.rewardBasedVideo.Show();
			return true;
		}

		#endregion

		#region Message

		public class LoadFinished : MessageBase
		{
			public string UnitId;
			public bool Success;
			public string Message;
			public TimeSpan Elapsed;
		}

		public class VideoFinished : MessageBase
		{
			public bool Rewarded;
			public Reward Reward;
		}

		public class VideoClosed : MessageBase
		{
		}

		#endregion
	}
}
