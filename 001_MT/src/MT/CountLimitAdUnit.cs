using System;
using UnityEngine;
using Melvezo;

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	//	횟수제한이 걸린 광고를 표현하는 클래스
	//	기본 지정된 시간마다 획수가 초기화됩니다.
	////////////////////////////////////////////////////////////////////////////////
	public abstract class CountLimitAdUnit : AdUnit
	{
		public abstract int MaxWatchCount { get; }
		public abstract int CurrentWatchCount { get; protected set; }

		protected abstract TimeSpan GetPeriod();

		public override bool IsAvailable()
		{
			// 경과일이 지났으면 true
			if (LastWatchTime + GetPeriod() < TimeModule.ClockTime)
				return true;

			// 경과일이 안지났으면 횟수보고 판단
			return CurrentWatchCount < MaxWatchCount;
		}

		public override void UpdateWatchTime(bool isStarted)
		{
			if (isStarted == true)
			{
				// 기한이 지났으면 횟수 초기화
				if (LastWatchTime + GetPeriod() < TimeModule.ClockTime)
					CurrentWatchCount = 0;

				++CurrentWatchCount;
			}

			// The base call comes last because it overwrites LastWatchTime, which the period check
			// above depends on.
			base.UpdateWatchTime(isStarted);
		}
	}
}
