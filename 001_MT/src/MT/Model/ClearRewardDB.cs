/*
 * Loads per-chapter, per-episode clear rewards from the game's ClearRewardTable into a jagged list
 * indexed by chapter minus one, then episode minus one. It can also turn one entry into server
 * items. Load grows the lists on demand with default entries, so rows may arrive in any order.
 * Item strings are read as a type with an optional underscore and count, then filtered against a
 * fixed set of allowed item types.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;

namespace MT.Model
{
    public static class ClearRewardDB
    {
        public struct ItemReward
        {
            /// <summary>
            /// Taken from the number after the underscore, or 1 when there is none.
            /// </summary>
            public ServerItemType Type;
            public int Count;
        }

        public struct RewardData
        {
            public string Id;

            public int ChapterNum;
            public int EpisodeNum;

            /// <summary>
            /// Becomes a coin server item only when it is at least 1.
            /// </summary>
            public int Coin;
            public List<ItemReward> Item;
        }

        // 2차원으로 만들어서 관리해도 되는데, 챕터별로 화별 개수가 상당히 다르면 메모리 낭비가 심해져서 List<List>로 일단 구성한
        // 챕터와 화는 1부터 시작이지만 리스트 인덱스 기준으로는 -1이 붙음에 유의
        public static List<List<RewardData>> Data = new List<List<RewardData>>();

        public static void Load()
        {
            // An empty table is logged and leaves Data unchanged.
            if (GameDB.ClearRewardTable.Count == 0)
            {
                Debug.LogError("ClearRewardDB 생성 실패: ClearRewardTable이 비어있습니다.");
                return;
            }

            foreach (var row in GameDB.ClearRewardTable.Rows)
            {
                // Pads the lists so chapter N sits at index N-1. For example, a first row for
                // chapter 3, episode 2 creates three chapter lists and two entries in chapter 3's
                // list. The first of those entries is a default placeholder, with null Id and
                // Item, until its own row is read.
                while (Data.Count < row.ChapterNum)
                {
                    Data.Add(new List<RewardData>());
                }

                while (Data[row.ChapterNum - 1].Count < row.EpisodeNum)
                {
                    Data[row.ChapterNum - 1].Add(new RewardData());
                }

                RewardData data;
                data.Id = row.Id;
                data.ChapterNum = row.ChapterNum;
                data.EpisodeNum = row.EpisodeNum;
                data.Coin = row.Coin;
                data.Item = ReadItemReward(row.Id, row.Item);
                // A later row with the same chapter and episode overwrites the earlier one.
                Data[row.ChapterNum - 1][row.EpisodeNum - 1] = data;
            }
        }

        // 코드상에서는 ClearRewardTable 칼럼을 쓰지 않고 ClearRewardDB 포맷으로 사용한다
        public static List<MT.Common.ServerItem> ConvertToServerItems(RewardData rewardData)
        {
            var itemList = new List<MT.Common.ServerItem>();
            // The coin comes first, then the items in stored order.
            if (1 <= rewardData.Coin) itemList.Add(ServerItem.NewCoin(rewardData.Coin));
            foreach (var reward in rewardData.Item)
            {
                itemList.Add(new ServerItem { Type = reward.Type, IntArg = reward.Count });
            }
            return itemList;
        }

        private static List<ItemReward> ReadItemReward(string rewardId, List<string> rawData)
        {
            var itemReward = new List<ItemReward>();

            foreach (var rewardString in rawData)
            {
                // For example, "Hammer_3" gives Hammer with count 3, and "Hammer" gives count 1.
                string[] splitString = rewardString.Split('_');
                ServerItemType itemType = StringConv.ToEnum<ServerItemType>(splitString[0], true);
                var count = splitString.Length < 2 ? 1 : splitString[1].ToInt(1);
                // Types outside IsValidReward are logged with the row Id and dropped; valid ones
                // are kept in order.
                if (!IsValidReward(itemType))
                    Debug.LogWarning("ClearReward의 Item항목에 사용할 수 없는 아이템이 포함되어 있습니다, Id=" +
                                     rewardId + ", ItemType=" + itemType);
                else
                    itemReward.Add(new ItemReward {Type = itemType, Count = count});
            }

            return itemReward;
        }

        private static bool IsValidReward(ServerItemType t)
        {
            // Eleven types pass and any other returns false, so coins can enter a reward only
            // through the Coin column.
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
    }
}
