/*
 * Storage key strings; a saved value is found only under its exact string, so changing a value
 * here stops lookups from finding data saved under the old one.
 */
namespace MT.Model {
    public static class StorageKey {
        /// <summary>
        /// One watch-count key for each AdKind member, matched by name.
        /// </summary>
        public const string TODO_LIST_AD_WATCH_COUNT = "TodoListAdWatchCuont";
        public const string MAIL_BOX_AD_WATCH_COUNT = "MailBoxAdWatchCount";
        public const string BONUS_MOVE_AD_WATCH_COUNT = "BonusMoveAdWatchCount";
        public const string BONUS_HEART_AD_WATCH_COUNT = "BonusHeartAdWatchCount";
        public const string DOUBLE_BONUS_REWARD_AD_WATCH_COUNT = "DoubleBonusRewardAdWatchCount";
        public const string INTERSTITIAL_AD_WATCH_COUNT = "InterstitialAdWatchCount";
        public const string BONUS_BATTERY_PACK_AD_WATCH_COUNT = "BonusBatteryPackAdWatchCount";

        public const string SELECTED_CHARACTER = "SelectedCharacter";

        /// <summary>
        /// The butterfly event keys start with "ButterflyCollectingEvent_", and the last four start
        /// with "ButterflyCollectingEventRanking_" instead.
        /// </summary>
        public const string BUTTERFLY_COLLECTING_EVENT_ID = "ButterflyCollectingEvent_EventId";
        public const string BUTTERFLY_COLLECTING_EVENT_BEGIN_DATE = "ButterflyCollectingEvent_BeginDate";
        public const string BUTTERFLY_COLLECTING_EVENT_END_DATE = "ButterflyCollectingEvent_EndDate";
        public const string BUTTERFLY_COLLECTING_EVENT_COLLECTED_COUNT = "ButterflyCollectingEvent_CollectedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_LAST_CHECKED_COUNT = "ButterflyCollectingEvent_LastCheckedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_SEED = "ButterflyCollectingEventRanking_Seed";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_TOP_SCORE = "ButterflyCollectingEventRanking_TopScore";
        public const string BUTTERFLY_COLLECTING_EVENT_RANKING_PROCEED_COUNT = "ButterflyCollectingEventRanking_ProceedCount";
        public const string BUTTERFLY_COLLECTING_EVENT_FRIEND_RANKING_CACHE = "ButterflyCollectingEventRanking_FriendRankingCache";

        /// <summary>
        /// Unlike most keys here, these values and PIGGY_BANK are upper-case with underscores,
        /// identical to their constant names.
        /// </summary>
        public const string TAILOR_CLASS_EVENT_ID = "TAILOR_CLASS_EVENT_ID";
        public const string TAILOR_CLASS_WIN_COUNT = "TAILOR_CLASS_WIN_COUNT";

        public const string PIGGY_BANK = "PIGGY_BANK";

        /// <summary>
        /// This is only the start of a key: it ends in an underscore, and full keys are this text
        /// followed by more.
        /// </summary>
        public const string USER_RECORD_PREFIX = "USER_RECORD_";

        public const string TICKET_MACHINE_LAST_RECEIPT_DATE = "TicketMachineLastReceiptDate";
        public const string TICKET_MACHINE_ACCUMULATED_RECEIPT_COUNT = "TicketMachineAccumulateReceiptCount";
        public const string TICKET_MACHINE_ACCUMULATED_RECEIPT_TICKET_AMOUNT = "TicketMachineAccumulateReceiptTicketAmount";
               
        public const string COMEBACK_REWARD_LAST_DATE = "ComebackRewardLastDate";
        public const string COMEBACK_REWARD_COUNT = "ComebackRewardCount";
    }
}
