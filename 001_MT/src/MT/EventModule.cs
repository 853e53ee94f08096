/*
 * Tracks which server event entries are active at the current clock time and notifies listeners.
 * Update rechecks at most once per second, and only after TimeModule is initialized; a shop list
 * update triggers an immediate recheck. CheckActiveEvents compares the active id set with the
 * previous one. Only when they differ does it send EventInfoUpdated, followed by one EventStarted
 * per newly active id.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;

namespace MT
{
	/// <summary>
	/// 서버에서 받은 이벤트 일정(SyncResources.Events)을 시계 시각과 맞춰 보고,
	/// 일정이 바뀌거나 이벤트가 시작될 때 알린다.
	/// </summary>
	public class EventModule : Module
	{
		public class EventInfoUpdated : MessageBase { }

		public class EventStarted : MessageBase
		{
			public string EventId;
		}

		private const float CHECK_INTERVAL = 1f;

		[Injection]
		private TimeModule timeModule;

		private HashSet<string> activeIds = new HashSet<string>();
		private float nextCheckTime;

		public override void Update()
		{
			if (!timeModule.IsInitialized || TimeEx.Time < nextCheckTime)
				return;

			nextCheckTime = TimeEx.Time + CHECK_INTERVAL;
			CheckActiveEvents();
		}

		[Handler]
		private void Handler(SyncReportModule.ShopItemListUpdated msg)
		{
			new EventInfoUpdated().Dispatch();
			CheckActiveEvents();
		}

		/// <summary>
		/// 해당 타입의 진행 중인 이벤트. 없으면 null
		/// </summary>
		public EventInfoRow GetActiveEvent(string type)
		{
			var events = SyncResources.Events;
			if (events == null)
				return null;

			// When several events of the type are active, the first one in list order is returned.
			return events.Find(x => x.Type == type && IsActiveEvent(x));
		}

		public bool IsActiveEvent(EventInfoRow info)
		{
			return info != null && info.Active && info.IsUntilPeriodFromClock(timeModule.ClockTime);
		}

		private void CheckActiveEvents()
		{
			var events = SyncResources.Events;
			var nowActive = new HashSet<string>();
			if (events != null)
			{
				foreach (var info in events)
				{
					if (IsActiveEvent(info))
						nowActive.Add(info.Id);
				}
			}

			// An unchanged set sends nothing. Events that have only ended still change the set,
			// and then only EventInfoUpdated is sent.
			if (nowActive.SetEquals(activeIds))
				return;

			var started = new List<string>();
			foreach (var id in nowActive)
			{
				if (!activeIds.Contains(id))
					started.Add(id);
			}
			activeIds = nowActive;

			new EventInfoUpdated().Dispatch();
			foreach (var id in started)
				new EventStarted { EventId = id }.Dispatch();
		}
	}
}
