/*
 * Builds in-memory indexes over the quest table and works out coin costs from them. Load walks
 * every QuestRow once and stores the same QuestData value in three places: a chapter and episode
 * list addressed by 1-based numbers, a list per MissionID in row order, and a flat map by Id.
 * CalcCostSum uses the chapter and episode list for every quest placed before the target. It uses
 * the flat map to expand unlock conditions transitively through GetAccumulatedUnlockCondition.
 * Nothing here is filled until Load has run.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT.Model
{
    public static class StoryQuestDB
    {
        public const string QUEST_ICON_FOLDER_PATH = "UI/Icons";
        public enum QuestType
        {
            Cosmetic,
            Costume,
            Cleaning,
            Conversation,
            NewEpisode
        }

        public struct QuestData
        {
            public string Id;
            public string MissionId;
            public QuestType QuestType;
            public string Icon;
            public bool IsEpisodeFirst;
            public bool IsFinal;
            public int ChapterNum;
            public int EpisodeNum;
            public int Cost;
            public string Client;
            public List<string> UnlockCondition;
            public List<string> UnlockCutscene;
            public List<string> ClearCutscene;

            /// <summary>
            /// Read from the table on every access, so it follows the current I18N.Code without
            /// rebuilding the data.
            /// </summary>
            public string Desc => GetDesc();

            /// <summary>
            /// Takes the column for the current language, then falls back to Desc_EN, Desc_English
            /// and finally the quest Id, skipping null or empty text; a language code without a
            /// case throws instead of falling back.
            /// </summary>
            private string GetDesc()
            {
                var row = GameDB.QuestTable.IdMap[Id];

                string desc;
                switch (I18N.Code)
                {
                    case LangCode.KO:
                        desc = row.Desc;
                        break;
                    case LangCode.EN:
                        desc = row.Desc_EN;
                        break;
                    case LangCode.ZH_CN:
                        desc = row.Desc_ZH_CN;
                        break;
                    case LangCode.ZH_TW:
                        desc = row.Desc_ZH_TW;
                        break;
                    case LangCode.DE:
                        desc = row.Desc_DE;
                        break;
                    case LangCode.FR:
                        desc = row.Desc_FR;
                        break;
                    case LangCode.ES:
                        desc = row.Desc_ES;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (!string.IsNullOrEmpty(desc))
                {
                    return desc;
                }
                if (!string.IsNullOrEmpty(row.Desc_EN))
                {
                    return row.Desc_EN;
                }
                if (!string.IsNullOrEmpty(row.Desc_English))
                {
                    return row.Desc_English;
                }
                return row.Id;
            }
        }

        /// <summary>
        /// Data[챕터 인덱스][스테이지 인덱스][퀘스트 Id] 순서로 접근합니다
        /// </summary>
        public static List<List<Dictionary<string, QuestData>>> Data
            = new List<List<Dictionary<string, QuestData>>>();

        /// <summary>
        /// ChainedData[체인 Id][Stage]로 접근합니다
        /// </summary>
        public static Dictionary<string, List<QuestData>> ChainedData = new Dictionary<string, List<QuestData>>();
        /// <summary>
        /// GetAccumulatedUnlockCondition indexes this map without checking, so every Id named in an
        /// UnlockCondition must be a loaded quest.
        /// </summary>
        public static Dictionary<string, QuestData> DictionaryData = new Dictionary<string, QuestData>();

        /// <summary>
        /// Builds all three indexes in one pass; with an empty table it logs and builds nothing,
        /// and calling it a second time throws at the first Id that was already added.
        /// </summary>
        public static void Load()
        {
            if (GameDB.QuestTable.Count == 0)
            {
                Debug.LogError("StoryQuestDB 생성 실패: QuestTable가 비어있습니다.");
                return;
            }

            foreach (QuestRow row in GameDB.QuestTable.Rows)
            {
                // Grows the lists so the 1-based ChapterNum and EpisodeNum become valid indexes; a
                // first row at chapter 3, episode 2 creates three chapter lists and two episode
                // maps in the third one, and lands in Data[2][1].
                while (Data.Count < row.ChapterNum)
                {
                    Data.Add(new List<Dictionary<string, QuestData>>());
                }

                while (Data[row.ChapterNum - 1].Count < row.EpisodeNum)
                {
                    Data[row.ChapterNum - 1].Add(new Dictionary<string, QuestData>());
                }

                var data = new QuestData
                {
                    Id = row.Id,
                    MissionId = row.MissionID,
                    QuestType = InferQuestType(row.Icon, row.IsEpisodeFirst),
                    Icon = row.Icon,
                    IsEpisodeFirst = row.IsEpisodeFirst,
                    IsFinal = row.IsFinal,
                    ChapterNum = row.ChapterNum,
                    EpisodeNum = row.EpisodeNum,
                    Cost = row.Cost,
                    Client = row.Client,
                    UnlockCondition = row.UnlockCondition,
                    UnlockCutscene = row.UnlockCutscene,
                    ClearCutscene = row.ClearCutscene
                };
                Data[row.ChapterNum - 1][row.EpisodeNum - 1].Add(row.Id, data);

                // Get-or-create, so quests sharing a MissionID are listed in table row order.
                ChainedData[row.MissionID] = ChainedData.ContainsKey(row.MissionID) ? ChainedData[row.MissionID] : new List<QuestData>();
                ChainedData[row.MissionID].Add(data);

                DictionaryData.Add(row.Id, data);
            }
        }

        /// <summary>
        /// 이 퀘스트 보상을 수령하려면 트리를 클리어하는데 얼마의 코인이 필요한지 계산합니다
        /// </summary>
        public static int CalcCostSum(string id)
        {
            // -1 marks an Id that Load never saw and is not a cost.
            if (!DictionaryData.ContainsKey(id))
            {
                Debug.LogWarning($"StoryQuestDB.CalcCostSum, 유효하지 않은 퀘스트 ID입니다: {id}");
                return -1;
            }

            int result = 0;

            var targetQuest = DictionaryData[id];
            // Adds the cost of every quest in earlier chapters, then of earlier episodes in this
            // chapter; for chapter 2, episode 3 that is all of Data[0] plus Data[1][0] and
            // Data[1][1].
            for (int i = 0; i < targetQuest.ChapterNum - 1; ++i)
            {
                result += Data[i].Sum(
                    episodeQuests =>
                    episodeQuests.Sum(quest => quest.Value.Cost));
            }
            for (int i = 0; i < targetQuest.EpisodeNum - 1; ++i)
            {
                result += Data[targetQuest.ChapterNum - 1][i].Sum(quest => quest.Value.Cost);
            }

            // Each transitive prerequisite counts once in this sum, however many paths reach it.
            var requiredQuests = GetAccumulatedUnlockCondition(id);
            result += requiredQuests.Sum(quest => DictionaryData[quest].Cost);

            result += targetQuest.Cost;

            return result;
        }

        /// <summary>
        /// Collects every quest reachable through UnlockCondition links, each once and in no set
        /// order; if A needs B, B needs C and D, and C needs D, the result for A is B, C and D, and
        /// the HashSet makes cycles end.
        /// </summary>
        private static List<string> GetAccumulatedUnlockCondition(string id)
        {
            HashSet<string> questSet = new HashSet<string>();
            
            var quest = DictionaryData[id];
            var sector = quest.UnlockCondition.Clone();
            
            while (0 < sector.Count)
            {
                int sCount = sector.Count;
                // Walks the items present at the start of this pass from the end, so RemoveAt(i)
                // never shifts an index still to be visited; AddRange appends new conditions after
                // them, and the next while iteration handles those.
                for (int i = sCount - 1; i >= 0; --i)
                {
                    string curId = sector[i];
                    sector.RemoveAt(i);
                    if (questSet.Contains(curId))
                        continue;

                    questSet.Add(curId);
                    sector.AddRange(DictionaryData[curId].UnlockCondition);
                }
            }

            return questSet.ToList();
        }

        /// <summary>
        /// An icon with no case throws, which stops Load partway with the earlier rows already
        /// indexed.
        /// </summary>
        private static QuestType InferQuestType(string iconName, bool isEpisodeFirst)
        {
            switch (iconName)
            {
                case "quest_hair":
                    return QuestType.Cosmetic;
                case "quest_top":
                case "quest_bottoms":
                    return QuestType.Costume;
                case "quest_cleaning":
                    return QuestType.Cleaning;
                case "quest_conversation":
                    return isEpisodeFirst ? QuestType.NewEpisode : QuestType.Conversation;
                default:
                    throw new Exception($"StoryQuestDB.GetQuestTypeFromIcon: 타입을 유추할 수 없는 아이콘입니다, icon={iconName}");
            }
        }
    }
}
