/*
 * Keeps local counts of stackable, non-server-only items in one dictionary, plus a stage number.
 * Set replaces everything from a full list, Add and Remove apply changes, IsAffordable checks a
 * cost and CopyTo mirrors one inventory into another. Every write goes through SetCount, which
 * dispatches ItemUpdated only when IsNotifyingEnabled is on and the stored value actually changes.
 * Item types rejected by IsManaged are skipped everywhere without error.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;

namespace MT
{
	/// <summary>
	/// 쌓을 수 있는 아이템(코인, 별, 부스터 등)의 수량과 스테이지 진행 번호를 보관한다.
	/// 서버에서만 관리하는 타입과 쌓을 수 없는 타입은 다루지 않는다.
	/// </summary>
	public class Inventory
	{
		public class ItemUpdated : MessageBase
		{
			public ServerItemType Type;
			public int Value;
		}

		/// <summary>
		/// Types that were never written read as 0 through GetOrDefault, so a missing key and a
		/// zero count behave the same.
		/// </summary>
		private Dictionary<ServerItemType, int> counts = new Dictionary<ServerItemType, int>();

		/// <summary>
		/// 수량이 바뀔 때 ItemUpdated 를 보낼지의 여부
		/// </summary>
		public bool IsNotifyingEnabled;

		public int StageNumber;

		public int Coin { get { return Get(ServerItemType.Coin); } set { SetCount(ServerItemType.Coin, value); } }
		public int Star { get { return Get(ServerItemType.Star); } set { SetCount(ServerItemType.Star, value); } }
		public int EventTicket { get { return Get(ServerItemType.EventTicket); } set { SetCount(ServerItemType.EventTicket, value); } }
		public int BoosterRocketAndButterfly { get { return Get(ServerItemType.BoosterRocketAndButterfly); } set { SetCount(ServerItemType.BoosterRocketAndButterfly, value); } }
		public int BoosterBomb { get { return Get(ServerItemType.BoosterBomb); } set { SetCount(ServerItemType.BoosterBomb, value); } }
		public int BoosterCube { get { return Get(ServerItemType.BoosterCube); } set { SetCount(ServerItemType.BoosterCube, value); } }
		public int Eraser { get { return Get(ServerItemType.Eraser); } set { SetCount(ServerItemType.Eraser, value); } }
		public int Scissors { get { return Get(ServerItemType.Scissors); } set { SetCount(ServerItemType.Scissors, value); } }
		public int Hammer { get { return Get(ServerItemType.Hammer); } set { SetCount(ServerItemType.Hammer, value); } }

		/// <summary>
		/// 전체 수량으로 덮어쓴다. 목록에 없는 타입은 0이 된다.
		/// </summary>
		public void Set(List<ServerItem> totalItems)
		{
			// Duplicate entries are summed first: two Coin entries of 100 and 50 become one total
			// of 150.
			var totals = new Dictionary<ServerItemType, int>();
			if (totalItems != null)
			{
				foreach (var item in totalItems)
				{
					if (IsManaged(item.Type))
						totals[item.Type] = totals.GetOrDefault(item.Type) + item.Count;
				}
			}

			// The keys are copied because SetCount writes into counts during the loop. Types held
			// before but absent from the new list are set to 0, so a null or empty list zeroes
			// everything.
			foreach (var type in new List<ServerItemType>(counts.Keys))
			{
				if (!totals.ContainsKey(type))
					SetCount(type, 0);
			}
			foreach (var kv in totals)
				SetCount(kv.Key, kv.Value);
		}

		public void Add(List<ServerItem> items)
		{
			if (items == null)
				return;

			foreach (var item in items)
				Add(item);
		}

		public void Add(ServerItem item)
		{
			if (item == null || !IsManaged(item.Type))
				return;

			// Entries of the same type are added one after another, so two Coin entries of 10
			// raise Coin by 20 and can send two messages.
			SetCount(item.Type, Get(item.Type) + item.Count);
		}

		public void Remove(List<ServerItem> items)
		{
			if (items == null)
				return;

			foreach (var item in items)
			{
				// No lower bound is applied: removing 5 from a count of 3 stores -2.
				if (IsManaged(item.Type))
					SetCount(item.Type, Get(item.Type) - item.Count);
			}
		}

		public bool IsAffordable(List<ServerItem> items)
		{
			// Costs are summed per type before comparing, so two entries of 30 Coin need 60 Coin
			// in stock. Unmanaged types never block the purchase.
			var required = new Dictionary<ServerItemType, int>();
			foreach (var item in items)
			{
				if (IsManaged(item.Type))
					required[item.Type] = required.GetOrDefault(item.Type) + item.Count;
			}

			foreach (var kv in required)
			{
				if (Get(kv.Key) < kv.Value)
					return false;
			}
			return true;
		}

		public void CopyTo(Inventory target)
		{
			// Types the target has but this inventory lacks are set to 0, then every count here is
			// written, so the target ends with the same counts. Messages follow the target's own
			// IsNotifyingEnabled.
			foreach (var type in new List<ServerItemType>(target.counts.Keys))
			{
				if (!counts.ContainsKey(type))
					target.SetCount(type, 0);
			}
			foreach (var kv in counts)
				target.SetCount(kv.Key, kv.Value);

			target.StageNumber = StageNumber;
		}

		private static bool IsManaged(ServerItemType type)
		{
			return type.IsStackable() && !type.IsServerOnlyType();
		}

		private int Get(ServerItemType type)
		{
			return counts.GetOrDefault(type);
		}

		private void SetCount(ServerItemType type, int value)
		{
			int prev = Get(type);
			// The value is stored even when it is unchanged; only sending the message depends on a
			// difference.
			counts[type] = value;

			if (IsNotifyingEnabled && prev != value)
				new ItemUpdated { Type = type, Value = value }.Dispatch();
		}
	}
}
