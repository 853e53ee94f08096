/*
 * Fixed event name strings; anything matching them compares the string values, which mostly equal
 * the constant names but not always, so copy the values rather than deriving them from the names.
 */
namespace MT.Model {
    public static class MeldeDorEvent {
        /// <summary>
        /// The ten milestone events carry two-digit prefixes 00 to 09 and use spaces, so an ordinal
        /// sort of the strings keeps their order; the STAGE23, STAGE72 and STAGE210 values end in
        /// ACHIEVED rather than COMPLETE.
        /// </summary>
        public const string FIRST_PURCHASE = "00_FIRST PURCHASE";
        public const string NPSN_LOGIN = "01_NPSN LOGIN";
        public const string DL_START = "02_DL START";
        public const string DL_COMPLETE = "03_DL COMPLETE";
        public const string STAGE_01_COMPLETE = "04_STAGE01 COMPLETE";
        public const string TUTORIAL_COMPLETE = "05_TUTORIAL COMPLETE";
        public const string STAGE_09_COMPLETE = "06_STAGE09 COMPLETE";
        public const string STAGE_23_ACHIEVED = "07_STAGE23 ACHIEVED";
        public const string STAGE_72_ACHIEVED = "08_STAGE72 ACHIEVED";
        public const string STAGE_210_ACHIEVED = "09_STAGE210 ACHIEVED";
        /// <summary>
        /// Here the values use spaces where the names use underscores, as in "AD_MAIL COIN", and
        /// AD_MOVE_BONUS has the value "AD_MOVEBONUS" with no separator.
        /// </summary>
        public const string AD_MAIL_COIN = "AD_MAIL COIN";
        public const string AD_TODO_COIN = "AD_TODO COIN";
        public const string AD_HEART = "AD_HEART";
        public const string AD_DAILY_USERS = "AD_DAILY USERS";
        public const string AD_DAILY_COMPLETION = "AD_DAILY COMPLETION";
        public const string AD_USERS_UNIQ = "AD_USERS_UNIQ";
        public const string AD_MOVE_BONUS = "AD_MOVEBONUS";
        public const string AD_INTERSTITIAL = "AD_INTERSTITIAL";

        /// <summary>
        /// From here on, each value equals its constant name.
        /// </summary>
        public const string AD_BATTERY = "AD_BATTERY";
        public const string AD_DOUBLE = "AD_DOUBLE";

        public const string AD_TODO_T1_IMP = "AD_TODO_T1_IMP";
        public const string AD_TODO_T2_IMP = "AD_TODO_T2_IMP";
        public const string AD_TODO_T3_IMP = "AD_TODO_T3_IMP";

        public const string AD_HEART_T1_IMP = "AD_HEART_T1_IMP";
        public const string AD_HEART_T2_IMP = "AD_HEART_T2_IMP";
        public const string AD_HEART_T3_IMP = "AD_HEART_T3_IMP"; 

        public const string AD_DOUBLE_T1_IMP = "AD_DOUBLE_T1_IMP";
        public const string AD_DOUBLE_T2_IMP = "AD_DOUBLE_T2_IMP";
        public const string AD_DOUBLE_T3_IMP = "AD_DOUBLE_T3_IMP";

        public const string AD_MOVE_T1_IMP = "AD_MOVE_T1_IMP";
        public const string AD_MOVE_T2_IMP = "AD_MOVE_T2_IMP";
        public const string AD_MOVE_T3_IMP = "AD_MOVE_T3_IMP";

        public const string AD_MAIL_T1_IMP = "AD_MAIL_T1_IMP";
        public const string AD_MAIL_T2_IMP = "AD_MAIL_T2_IMP";
        public const string AD_MAIL_T3_IMP = "AD_MAIL_T3_IMP";

        public const string AD_TODO_T1_USER = "AD_TODO_T1_USER";
        public const string AD_TODO_T2_USER = "AD_TODO_T2_USER";
        public const string AD_TODO_T3_USER = "AD_TODO_T3_USER";

        public const string AD_HEART_T1_USER = "AD_HEART_T1_USER";
        public const string AD_HEART_T2_USER = "AD_HEART_T2_USER";
        public const string AD_HEART_T3_USER = "AD_HEART_T3_USER";

        public const string AD_DOUBLE_T1_USER = "AD_DOUBLE_T1_USER";
        public const string AD_DOUBLE_T2_USER = "AD_DOUBLE_T2_USER";
        public const string AD_DOUBLE_T3_USER = "AD_DOUBLE_T3_USER";

        public const string AD_MOVE_T1_USER = "AD_MOVE_T1_USER";
        public const string AD_MOVE_T2_USER = "AD_MOVE_T2_USER";
        public const string AD_MOVE_T3_USER = "AD_MOVE_T3_USER";

        public const string AD_MAIL_T1_USER = "AD_MAIL_T1_USER";
        public const string AD_MAIL_T2_USER = "AD_MAIL_T2_USER";
        public const string AD_MAIL_T3_USER = "AD_MAIL_T3_USER";


        /// <summary>
        /// The BATTERY tiered constants sit after the other groups but follow the same T1 to T3
        /// pattern, with _IMP before _USER.
        /// </summary>
        public const string AD_BATTERY_T1_IMP = "AD_BATTERY_T1_IMP";
        public const string AD_BATTERY_T2_IMP = "AD_BATTERY_T2_IMP";
        public const string AD_BATTERY_T3_IMP = "AD_BATTERY_T3_IMP";

        public const string AD_BATTERY_T1_USER = "AD_BATTERY_T1_USER";
        public const string AD_BATTERY_T2_USER = "AD_BATTERY_T2_USER";
        public const string AD_BATTERY_T3_USER = "AD_BATTERY_T3_USER";
    }
}
