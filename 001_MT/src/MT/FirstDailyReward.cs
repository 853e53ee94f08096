//====================================================
// 첫 출석 보상 
//----------------------------------------------------

using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using System;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// Holds first-attendance reward progress copied from attendance state updates, and decides
	/// whether today's reward can be claimed.
	/// </summary>
	public class FirstDailyReward : ResettableEntity
	{
		public const int REWARD_DAY_NUMBER_MAX = 8;

		[Injection] TimeModule timeModule;

		bool isRecoveryProcessed;

		public FirstDailyReward()
		{
		}

		/// <summary>
		/// Completion is reached when either day number hits the maximum. For example, a last
		/// rewarded day of 8 completes it even if the past maximum is 3.
		/// </summary>
		public bool IsCompleted { get { return RewardDayNumberInPast >= REWARD_DAY_NUMBER_MAX || !(LastRewardDayNumber < REWARD_DAY_NUMBER_MAX); } }

		public int RewardDayNumberInPast { get; private set; }
		public int LastRewardDayNumber { get; private set; }
		public DateTime LastRewardTimestamp { get; private set; }

		protected override bool OnSetup()
		{
			// Resetting on setup lets the next attendance update run costume recovery again.
			isRecoveryProcessed = false;
			return true;
		}

		protected override void OnCleanup()
		{
		}

		[Handler]
		void Handler(AttendanceModule.StateUpdated msg)
		{
			RewardDayNumberInPast = msg.Solid.MaxFirstRewardDayNumberInPast;
			LastRewardDayNumber = msg.Solid.LastFirstRewardDayNumber;
			LastRewardTimestamp = msg.Solid.LastFirstRewardTimestamp;

			RecoveryCostume();
		}

		[ReplyHandler]
		void Handler(DevSetAttendanceTimeReq req)
		{
			if (req.Success && req.IsFirstDailyReward) { LastRewardTimestamp = req.Time; }
		}

		public bool IsAvailable()
		{
			if (IsCompleted) { return false; }

			// The reward is also held back until the stage number reaches 7.
			if (SyncResources.StageNumber < 7) { return false; }

			// Only calendar dates are compared, so one claim is allowed per clock day. A last
			// reward at 23:59 allows another at 00:00 the next day.
			return timeModule.ClockTime.Date > LastRewardTimestamp.Date;
		}

		public FirstDailyRewardReq BuildRequest()
		{
			return new FirstDailyRewardReq() { LocalTime = timeModule.ClockTime };
		}

		public CostumeItem GetRewardCostume(int day)
		{
			switch (day)
			{
				case 2: return CostumeItem.FromUniqueKey("Jacket/jamie/376");
				case 4: return CostumeItem.FromUniqueKey("Pants/jamie/377");
				case 8: return CostumeItem.FromUniqueKey("Cosmetic/jamie/DailyBonusHair");
				default: return default(CostumeItem);
			}
		}

		void RecoveryCostume()
		{
			// Runs at most once per setup. It adds the costume for every day from 1 up to the
			// larger of the two day numbers. Days other than 2, 4 and 8 give the default item, and
			// any item of Unknown type is skipped.
			if (isRecoveryProcessed) { return; }

			var maxDay = Mathf.Max(RewardDayNumberInPast, LastRewardDayNumber);
			for (int day = 1; day <= maxDay; ++day)
			{
				var costumeItem = GetRewardCostume(day);
				if (costumeItem.ItemType == CostumeItemType.Unknown) { continue; }

				CostumeStorage.CollectCostumes.Add(costumeItem);
			}
			isRecoveryProcessed = true;
		}
	}
}
