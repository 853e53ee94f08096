namespace MT
{
    /// <summary>
    /// 랭킹 한 줄. Ranking.Recalculate()가 Rank(동점은 같은 순위)와 Order(정렬 위치)를 매긴다.
    /// </summary>
    public struct RankingInfo
    {
        public string Id;
        public string DisplayName;
        public int Score;
        public bool IsFriend;
        public int Rank;
        public int Order;

        public void ResetRankAndOrder()
        {
            Rank = 0;
            Order = -1;
        }
    }
}
