namespace MT.Common {
    /// <summary>
    /// Values follow declaration order from MailBox = 0. Add new kinds at the end so existing
    /// integers keep their meaning.
    /// </summary>
    public enum AdKind {
        /// <summary> 메일 광고 </summary>
        MailBox,

        /// <summary> To Do List </summary>
        TodoList,

        /// <summary> 하트 채우기 광고 </summary>
        BonusHeart,

        /// <summary> 보너스 수 광고 </summary>
        BonusMove,

        /// <summary> 전면 광고 </summary>
        Interstitial,

        /// <summary> 더블 보상 광고 </summary>
        DoubleBonusReward,

        /// <summary> 보너스 배터리 </summary>
        BonusBatteryPack
    }
}
