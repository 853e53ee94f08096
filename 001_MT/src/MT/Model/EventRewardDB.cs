/*
 * Builds an in-memory reward lookup from the event reward table, keyed by event id and then by
 * reward kind. Load strips a "_Default" suffix so that default rows are filed under the bare name,
 * and parses each row's server item and costume strings, dropping entries it cannot use with a
 * warning. Get tries the specific event first, then the event type's entries, and otherwise
 * returns an empty Item.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

using MT.Common;

namespace MT.Model
{
    public static class EventRewardDB
    {
		public class Item
		{
			public string   Id;
			public string   EventId;
            public List<ServerItem>   ServerItems;      // 보상 아이템
            public List<CostumeItem>   CostumeItems;     // 보상 아이템 (옷)
			public string   NoticeText;			// 팝업에 출력될 보상내용
		};

        private const string DEFAULT_POSTFIX = "_Default";

        /// <summary>
        /// Outer key is the event id with any "_Default" suffix removed; inner key is the row's
        /// Kind.
        /// </summary>
        public static Dictionary<string, Dictionary<int, Item>> Items = new Dictionary<string, Dictionary<int, Item>>();

		public static void Load()
		{
			// An empty table logs an error and leaves Items unchanged.
			if(GameDB.EventRewardTable.Count == 0)
			{
				Debug.LogError("EventRewardDB 생성 실패: EventRewardTable 비어있습니다.");
				return;
			}

            foreach(var pair in GameDB.EventRewardTable.Rows)
            {
                // For example "Spring_Default" is stored under "Spring", while the Item's EventId
                // keeps the full string.
                var eventId = pair.EventId.EndsWith(DEFAULT_POSTFIX) ? pair.EventId.Substring(0, pair.EventId.Length - DEFAULT_POSTFIX.Length) : pair.EventId;

                if (Items.ContainsKey(eventId) == false)
                {
                    Items.Add(eventId, new Dictionary<int, Item>());
                }

                var item = new Item()
                {
                    Id = pair.Id,
                    EventId = pair.EventId,
                    ServerItems = ReadServerItemReward(pair.Id, pair.ServerItem),
                    CostumeItems = ReadCostumeItemReward(pair.Id, pair.CostumeItem),
                    NoticeText = pair.NoticeText,
                };

                // Dictionary.Add throws when two rows share the same stripped event id and kind.
                Items[eventId].Add(pair.Kind, item);
            }
		}

		public static Item Get(string eventId, string eventType, int kind)
		{
			if(Items.ContainsKey(eventId) && Items[eventId].ContainsKey(kind))
			{
				return Items[eventId][kind];
			}
			else if(Items.ContainsKey(eventType) && Items[eventType].ContainsKey(kind)) //이벤트 종류별 Default값이 있으면 사용합니다.
			{
                return Items[eventType][kind];
			}
            
            Debug.Log("Default값이 지정되지 않은 이벤트 보상을 요청했습니다. eventType=" + eventType);
            // The fallback Item has every field null, so callers get null lists rather than empty
            // ones.
            return new Item();
		}

        private static List<ServerItem> ReadServerItemReward(string id, List<string> rawData)
        {
            var itemList = new List<ServerItem>();
            foreach(var itemString in rawData)
            {
                // Each entry has the form Type_Count, and a missing count means 1; "BoosterBomb_3"
                // gives three bombs and "Hammer" gives one.
                var split = itemString.Split('_');
                var type = StringConv.ToEnum<ServerItemType>(split[0], true);
                var count = split.Length < 2 ? 1 : split[1].ToInt(1);

                // Only the types listed in IsValidServerItemReward are kept; any other type is
                // skipped with a warning.
                if(IsValidServerItemReward(type) == false)
                {
                    Debug.LogWarning($"EventReward의 ServerItem항목에 사용할 수 없는 아이템이 포함되어 있습니다, Id={id}, ItemType={type}");
                    continue;
                }
                itemList.Add(new ServerItem()
                {
                    Type = type,
                    Count = count
                });
            }
            return itemList;
        }

        /// <summary>
        /// Whitelist of server item types allowed as event rewards.
        /// </summary>
        private static bool IsValidServerItemReward(ServerItemType t)
        {
            switch (t)
            {
                case ServerItemType.InfiniteHeart:
                case ServerItemType.BoosterRocketAndButterfly:
                case ServerItemType.BoosterBomb:
                case ServerItemType.BoosterCube:
                case ServerItemType.Eraser:
                case ServerItemType.EventTicket:
                case ServerItemType.Scissors:
                case ServerItemType.Hammer:
                case ServerItemType.InfiniteBoosterRocketAndButterfly:
                case ServerItemType.InfiniteBoosterBomb:
                case ServerItemType.InfiniteBoosterCube:
                    return true;

                default:
                    return false;
            }
        }

        private static List<CostumeItem> ReadCostumeItemReward(string id, List<string> rawData)
        {
            var itemList = new List<CostumeItem>();
            foreach (var item in rawData)
            {
                // Entries whose parsed key lacks a known type, a character id or a costume id are
                // skipped with a warning.
                var split = CostumeItem.FromUniqueKey(item);
                if(split.ItemType == CostumeItemType.Unknown || split.CharacterId.IsNullOrEmpty() || split.CostumeId.IsNullOrEmpty())
                {
                    Debug.LogWarning($"EventReward의 CostumeItem항목에 사용할 수 없는 아이템이 포함되어 있습니다, Id={id}, Item={item}");
                    continue;
                }
                itemList.Add(split);
            }
            return itemList;
        }
    }
}
