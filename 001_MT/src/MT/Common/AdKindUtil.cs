namespace MT.Common
{
    /// <summary>
    /// 광고 종류별 보상 아이템
    /// </summary>
    public static class AdKindUtil
    {
        /// <summary>
        /// 광고 시청으로 받는 아이템. 인벤토리에 쌓이지 않는 보상(이동 수, 배터리 팩, 더블 보상)은 None.
        /// 알 수 없는 종류면 null
        /// </summary>
        public static ServerItem ToReward(AdKind kind)
        {
            switch (kind)
            {
                case AdKind.MailBox:
                case AdKind.TodoList:
                    return ServerItem.NewCoin(50);
                case AdKind.BonusHeart:
                    return ServerItem.NewStackable(ServerItemType.Heart, 1);
                case AdKind.BonusMove:
                case AdKind.Interstitial:
                case AdKind.DoubleBonusReward:
                case AdKind.BonusBatteryPack:
                    return ServerItem.NewStackable(ServerItemType.None, 0);
                default:
                    return null;
            }
        }
    }
}
