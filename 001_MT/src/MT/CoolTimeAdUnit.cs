/*
 * Ad with a cool time after each watch. NextWatchTime is the last watch time plus the stored cool
 * time, and the ad is available once the clock passes it. UpdateWatchTime stores the success or
 * the fail cool time before the base class stamps and saves.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	//	쿨타임을 갖는 광고를 표현하는 추상적인 클래스
	////////////////////////////////////////////////////////////////////////////////
	public abstract class CoolTimeAdUnit : AdUnit
	{
		public DateTime NextWatchTime => LastWatchTime + CurrentCoolTime;

		public abstract TimeSpan SuccessCoolTime { get; }
		public abstract TimeSpan FailCoolTime { get; }
		protected abstract TimeSpan CurrentCoolTime { get; set; }

		public override bool IsAvailable()
		{			
			return TimeModule.ClockTime > NextWatchTime;
		}
		
		public override void UpdateWatchTime(bool isStarted)
		{
			// The cool time must be set before the base call saves basic storage; otherwise the
			// new value would not be in that save.
			CurrentCoolTime = isStarted ? SuccessCoolTime : FailCoolTime;
			base.UpdateWatchTime(isStarted);
		}
	}
}
