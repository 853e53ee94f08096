/*
 * Answers questions about a costume's sale row, looked up by unique key in CostumeSaleDB. It
 * checks whether the row's unlock condition and price are well-formed and whether the player's
 * UserRecord meets the condition. It also gives how far along the player is, what locked text to
 * show and what the costume costs. Every method first rejects empty keys and keys whose row isn't
 * on sale, returning a neutral result: false, the default text, 0 or an empty price. An unlock
 * condition is a UserRecordData with a type and either an episode name or an integer threshold.
 * Episode names are compared chapter first, then episode, and thresholds are compared with the
 * player's record of the same type.
 */
using Melvezo;
using MT.Model;
using MT.Common;
using UnityEngine;

namespace MT
{
    public class CostumeSaleHelper
    {
        /// <summary>
        /// Localization keys for the locked notice, one per unlock type; the default is also used
        /// for missing rows and types with no case below.
        /// </summary>
        const string COSTUME_LOCKED_NOTICE_DEFAULT = "desc_costumeLocked";
        const string COSTUME_LOCKED_NOTICE_EPISODE = "desc_costumeUnlockEpisode";
        const string COSTUME_LOCKED_NOTICE_LEVEL = "desc_costumeLockedLevel";
        const string COSTUME_LOCKED_NOTICE_ATTENDANCE = "desc_costumeLockedAttendance";
        const string COSTUME_LOCKED_NOTICE_COIN = "desc_costumeLockedCoin";
        const string COSTUME_LOCKED_NOTICE_BUTTERFLY = "desc_costumeLockedButterfly";
        const string COSTUME_LOCKED_NOTICE_FACEBOOK = "desc_costumeLockedFacebook";
        const string COSTUME_LOCKED_NOTICE_HEART = "desc_costumeLockedHeart";
        const string COSTUME_LOCKED_NOTICE_SNAPSHOT = "desc_costumeLockedSnapshot";
        const string COSTUME_LOCKED_NOTICE_ADVERTISEMENT = "desc_costumeLockedAdvertise";

        /// <summary> 유저 레코드가 유효한 값으로 설정되어 있는지 체크 </summary>
        public static bool IsValid(string uniqueKey)
        {
            // The same guard as the other methods; only rows that exist and are marked on sale are
            // considered.
            if (uniqueKey.IsNullOrEmpty()) {
                return false;
            }
            if (!CostumeSaleDB.Exist(uniqueKey)) {
                return false;
            }
            CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
            // ClearEpisode needs a name that parses to a nonzero chapter and episode, the counter
            // types need a positive IntArg, ConnectFacebook needs exactly 1, and None or any other
            // type goes straight to the price check.
            switch (row.UserRecordData.Type) {
                case UserRecordType.ClearEpisode: {
                        int chapter, episode;
                        UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out episode);

                        if (chapter == 0 || episode == 0) {
                            return false;
                        }
                    }
                    break;
                case UserRecordType.ClearLevel:
                case UserRecordType.GetAttendanceReward:
                case UserRecordType.UseCoin:
                case UserRecordType.UseButterfly:
                case UserRecordType.SendHeart:
                case UserRecordType.ShareSnapshot:
                case UserRecordType.WatchAdvertisement:
                    if (row.UserRecordData.IntArg <= 0) {
                        return false;
                    }
                    break;

                case UserRecordType.ConnectFacebook:
                    if (row.UserRecordData.IntArg != 1) {
                        return false;
                    }
                    break;
            }

            // For ClearLevel with IntArg 5 and a price of 300 gold and 0 tickets this returns
            // true; a gold value of -1 makes it false.
            return row.Price.IsValid();
        }

        /// <summary> shakekey에 맞는 의상을 잠금 해제했는지 판단 </summary>
        public static bool IsUnlocked(string uniqueKey)
        {
            if (uniqueKey.IsNullOrEmpty()) {
                return false;
            }
            if (!CostumeSaleDB.Exist(uniqueKey)) {
                return false;
            }
            CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
            // A row with no condition counts as unlocked without reading the player's record.
            if (row.UserRecordData.Type == UserRecordType.None) {
                return true;
            }

            // The player's current record for the same type as the condition.
            UserRecordData data = UserRecord.Get(row.UserRecordData.Type);

            switch (row.UserRecordData.Type) {
                case UserRecordType.ClearEpisode:

                    int chapter, episode;
                    UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out episode);
                    if (chapter == 0 || episode == 0) {
                        return false;
                    }

                    int chapter2, episode2;
                    UserRecordData.ParseEpisodeName(data.EpisodeName, out chapter2, out episode2);
                    if (chapter2 == 0 || episode2 == 0) {
                        return false;
                    }
                    // Required chapter 3 episode 2 against the player at chapter 3 episode 5 gives
                    // true through the episode comparison; a player at chapter 2 gives false
                    // whatever the episode.
                    if (chapter < chapter2) {
                        return true;
                    }
                    else if (chapter2 < chapter) {
                        return false;
                    }
                    else {
                        return episode <= episode2;
                    }

                case UserRecordType.ClearLevel:
                case UserRecordType.GetAttendanceReward:
                case UserRecordType.UseCoin:
                case UserRecordType.UseButterfly:
                case UserRecordType.ConnectFacebook:
                case UserRecordType.SendHeart:
                case UserRecordType.ShareSnapshot:
                case UserRecordType.WatchAdvertisement:
                    // The player's count must reach the requirement: with IntArg 10, a record of 7
                    // gives false and 10 or more gives true.
                    return row.UserRecordData.IntArg <= data.IntArg;
            }

            // Reached only for condition types that have no case above.
            return false;
        }

        /// <summary> 잠금해제 조건에 대한 설명 텍스트 추출 </summary>
        public static string GetLockedText(string uniqueKey)
        {
            // Fetched up front so that the early returns, None, and unhandled types all return the
            // default notice.
            string text = I18N.GetText(COSTUME_LOCKED_NOTICE_DEFAULT);

            if (uniqueKey.IsNullOrEmpty()) {
                return text;
            }
            if (!CostumeSaleDB.Exist(uniqueKey)) {
                return text;
            }
            CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
            if (row.UserRecordData.Type == UserRecordType.None) {
                return text;
            }

            UserRecordData data = UserRecord.Get(row.UserRecordData.Type);

            switch (row.UserRecordData.Type) {
                case UserRecordType.ClearEpisode:
                    int chapter, episode;
                    UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out episode);
                    // The episode notice gets only the required chapter and episode; most counter
                    // notices below get the requirement as {0} and the player's current value as
                    // {1}.
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_EPISODE), chapter, episode);
                    break;

                case UserRecordType.ClearLevel:
                    // The level notice gets only the requirement, and the Facebook notice below
                    // takes no arguments.
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_LEVEL), row.UserRecordData.IntArg);
                    break;

                case UserRecordType.GetAttendanceReward:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_ATTENDANCE), row.UserRecordData.IntArg, data.IntArg);
                    break;

                case UserRecordType.UseCoin:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_COIN), row.UserRecordData.IntArg, data.IntArg);
                    break;

                case UserRecordType.UseButterfly:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_BUTTERFLY), row.UserRecordData.IntArg, data.IntArg);
                    break;

                case UserRecordType.ConnectFacebook:
                    text = I18N.GetText(COSTUME_LOCKED_NOTICE_FACEBOOK);
                    break;

                case UserRecordType.SendHeart:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_HEART), row.UserRecordData.IntArg, data.IntArg);
                    break;

                case UserRecordType.ShareSnapshot:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_SNAPSHOT), row.UserRecordData.IntArg, data.IntArg);
                    break;

                case UserRecordType.WatchAdvertisement:
                    text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_ADVERTISEMENT), row.UserRecordData.IntArg, data.IntArg);
                    break;
            }

            return text;
        }

        /// <summary> 잠금 해제 조건의 진행도 추출 </summary>
        public static float GetUnlockProgress(string uniqueKey)
        {
            if (uniqueKey.IsNullOrEmpty()) {
                return 0f;
            }
            if (!CostumeSaleDB.Exist(uniqueKey)) {
                return 0f;
            }
            CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
            if (row.UserRecordData.Type == UserRecordType.None) {
                // type이 없는 경우에는 해제가 되어 있는 상태
                return 1;
            }

            float current = 0f;
            UserRecordData data = UserRecord.Get(row.UserRecordData.Type);
            switch (row.UserRecordData.Type) {
                case UserRecordType.ClearEpisode:
                    // Both episode names are turned into numbers and compared as a ratio, capped
                    // at 1, so a player past the requirement shows full progress.
                    int curEpisodeNum = UserRecordData.ConvertEpisodeNameToInt(data.EpisodeName);
                    int reqEpisodeNum = UserRecordData.ConvertEpisodeNameToInt(row.UserRecordData.EpisodeName);

                    current = (float)curEpisodeNum / reqEpisodeNum;
                    current = Mathf.Min(current, 1);
                    break;

                case UserRecordType.ClearLevel:
                case UserRecordType.GetAttendanceReward:
                case UserRecordType.UseCoin:
                case UserRecordType.UseButterfly:
                case UserRecordType.ConnectFacebook:
                case UserRecordType.SendHeart:
                case UserRecordType.ShareSnapshot:
                case UserRecordType.WatchAdvertisement:
                    // The float cast keeps the division from truncating: a record of 7 against 10
                    // gives 0.7 instead of 0, and 15 against 10 gives 1.5, capped to 1.
                    current = (float)data.IntArg / row.UserRecordData.IntArg;
                    current = Mathf.Min(current, 1);
                    break;
            }

            // Stays 0 for condition types with no case above.
            return current;
        }

        /// <summary> 지정된 의상의 가격을 반환 </summary>
        public static CostumeSalePrice GetPrice(string uniqueKey)
        {
            if (uniqueKey.IsNullOrEmpty()) {
                // A default price has zero gold and zero tickets, which CostumeItemView shows as a
                // ticket price of 0.
                return new CostumeSalePrice();
            }
            if (!CostumeSaleDB.Exist(uniqueKey)) {
                return new CostumeSalePrice();
            }
            CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);

            // CostumeSalePrice is a struct, so callers get a copy and can't change the row's price
            // through it.
            return row.Price;
        }
    }
}
