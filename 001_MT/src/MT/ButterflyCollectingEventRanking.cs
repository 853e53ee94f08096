/*
 * Keeps a simulated event ranking of 19 generated competitors, stored as a JSON list in
 * StashStorage together with a proceed counter. StartNewRanking creates the list and
 * ProceedRanking adds a random daily gain to every stored score and bumps the counter.
 * CreateRankingInfos refills the base ranking from storage. Clear empties the base ranking and
 * deletes both stored keys, while IsExistRanking only checks that the competitor key is present.
 */
using System.Collections.Generic;
using MT.Model;
using Random = UnityEngine.Random;

namespace MT
{
    /// <summary>
    /// 나비 채집 이벤트 랭킹. 가상의 경쟁자 목록을 StashStorage에 보관하고, 이벤트 하루가 지날 때마다(ProceedRanking) 경쟁자의 채집수를 올린다.
    /// </summary>
    public class ButterflyCollectingEventRanking : Ranking
    {
        const string COMPETITORS_KEY = "ButterflyCollectingEventRanking_Competitors";
        const string PROCEED_COUNT_KEY = "ButterflyCollectingEventRanking_ProceedCount";

        const int COMPETITOR_COUNT = 19;
        // 경쟁자는 참가 조건(10마리)을 넘긴 채로 시작한다.
        const int START_SCORE_MIN = 10;
        /// <summary>
        /// Integer Random.Range excludes the maximum, so start scores run from 10 to 49.
        /// </summary>
        const int START_SCORE_MAX = 50;
        /// <summary>
        /// For the same reason, daily gains run from 0 to 49.
        /// </summary>
        const int DAILY_SCORE_MAX = 50;

        public int ProceedCount
        {
            get { return StashStorage.GetInt(PROCEED_COUNT_KEY, 0); }
            private set { StashStorage.SetInt(PROCEED_COUNT_KEY, value); }
        }

        public bool IsExistRanking()
        {
            return StashStorage.StringKeys.ContainsKey(COMPETITORS_KEY);
        }

        public void StartNewRanking()
        {
            var competitors = new List<RankingInfo>();
            for (int i = 0; i < COMPETITOR_COUNT; ++i)
            {
                // Display names are numbers from 1000 to 9999 and may repeat between competitors.
                competitors.Add(new RankingInfo
                {
                    Id = "Competitor" + i,
                    DisplayName = "Player" + Random.Range(1000, 10000),
                    Score = Random.Range(START_SCORE_MIN, START_SCORE_MAX),
                });
            }

            SaveCompetitors(competitors);
            ProceedCount = 0;
        }

        public void ProceedRanking()
        {
            List<RankingInfo> competitors = LoadCompetitors();
            for (int i = 0; i < competitors.Count; ++i)
            {
                RankingInfo info = competitors[i];
                info.Score += Random.Range(0, DAILY_SCORE_MAX);
                competitors[i] = info;
            }

            SaveCompetitors(competitors);
            ProceedCount = ProceedCount + 1;
        }

        // 랭킹을 저장된 경쟁자로 다시 채운다 (친구와 유저는 호출하는 쪽이 더한다).
        public void CreateRankingInfos()
        {
            // base.Clear is used so the stored competitors survive; the override would delete
            // them.
            base.Clear();
            foreach (RankingInfo info in LoadCompetitors())
            {
                Add(info);
            }
        }

        public override void Clear()
        {
            base.Clear();
            StashStorage.RemoveString(COMPETITORS_KEY);
            StashStorage.RemoveInt(PROCEED_COUNT_KEY);
        }

        List<RankingInfo> LoadCompetitors()
        {
            string json = StashStorage.GetString(COMPETITORS_KEY, string.Empty);
            // A missing key gives an empty list. ProceedRanking would then save an empty list and
            // still increment the counter.
            if (string.IsNullOrEmpty(json)) return new List<RankingInfo>();
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<RankingInfo>>(json);
        }

        void SaveCompetitors(List<RankingInfo> competitors)
        {
            StashStorage.SetString(COMPETITORS_KEY, Newtonsoft.Json.JsonConvert.SerializeObject(competitors));
        }
    }
}
