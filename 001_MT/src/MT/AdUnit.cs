/*
 * Base for ad entries. Subclasses supply the kind, the reward, and a stored watch time and watch
 * count. This class stamps the watch time from the clock and saves basic storage, counts only
 * completed views and then saves stash storage, and lets a dev message clear the watch time.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	public class AdReward
	{
		public AdRewardKind Kind;
		public int Amount;
		
	}
}

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	//	광고 유닛을 표현하는 추상적인 클래스
	////////////////////////////////////////////////////////////////////////////////
	public abstract class AdUnit : ResettableEntity
	{

		[Injection] protected TimeModule TimeModule;

		public class DevResetWatchTimeCall : MessageBase { }

		public abstract MT.Common.AdKind Kind { get; }
		public abstract AdReward Reward { get; }
		public abstract DateTime LastWatchTime { get; protected set; }
		public abstract int CumulativeWatchCount { get; protected set; }

		protected override bool OnSetup()
		{
			return true;
		}
		protected override void OnCleanup()
		{
			
		}

		[Handler]
		void Handler(DevResetWatchTimeCall msg)
		{
			// DateTime.MinValue puts the last watch far in the past, so time-based availability
			// checks in subclasses pass at once.
			LastWatchTime = DateTime.MinValue;
			return;
		}

		public virtual bool IsAvailable()
		{
			return true;
		}

		public virtual void UpdateWatchTime(bool isStarted)
		{
			LastWatchTime = TimeModule.ClockTime;
			StorageModule.SaveNow<MT.Model.BasicStorage>();
		}

		public virtual void WatchFinish(bool isCompleted)
		{
			if (isCompleted)
			{
				++CumulativeWatchCount;
				StorageModule.SaveNow<MT.Model.StashStorage>();
			}
		}
	}
}
