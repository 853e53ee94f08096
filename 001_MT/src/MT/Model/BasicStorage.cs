/*
 * Keeps the player's persistent settings and progress (hearts, ad watch times and cooldowns,
 * offers, repeat stages, local notifications, events, boosters) in static fields, and saves them
 * to a JSON file through the Melvezo.LocalJsonStorage base class. MakeDefault seeds fresh values.
 * Serialize writes every persisted field as one JSON object. Deserialize reads the same keys back
 * in the same order with a forward-only JsonReader, using defaults for keys that are absent.
 * Because the fields are static, a load replaces the state shared by all callers. The static
 * helpers at the end change a value and then save the whole file through Melvezo.StorageModule.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;

namespace MT.Model
{
    /// <summary>
    /// Persisted fields are static, while the overrides run on an instance, and the base class
    /// decides when Serialize, Deserialize and MakeDefault are called. A field added here must be
    /// written in Serialize and read at the matching position in Deserialize, or its value is not
    /// kept between sessions.
    /// </summary>
    public class BasicStorage : Melvezo.LocalJsonStorage
    {
        /// <summary>
        /// Stored as the text of a LangCode enum member. GetLangCode parses it case-sensitively and
        /// falls back to the system language when the parse fails.
        /// </summary>
        public static string LangCode;
        public static string Npsn;
        /// <summary>
        /// Starts at 5 on a fresh save, and also when the key is absent from a loaded file.
        /// </summary>
        public static int HeartCount;
        /// <summary>
        /// Raw DateTime.UtcNow.Ticks saved as a plain long, not through DateTime.ToBinary as most
        /// times here are. It is also in UTC, while most other reset times in MakeDefault come from
        /// DateTime.Now.
        /// </summary>
        public static long LastHeartChargeTick;
        public static bool ReserveHeartUse;

        /// <summary>
        /// MakeDefault does not touch either mute flag. A key absent on load reads as false.
        /// </summary>
        public static bool SoundMute;
        public static bool BGMMute;

        public static string ContinuousPlayedStageId;
        public static int ContinuousStageFailed;
        public static int AccumulatedStageFailed;
        /// <summary>
        /// LastPlayTime and the other DateTime fields are saved as the long from ToBinary, which
        /// encodes the DateTimeKind as well as the ticks, and they are read back from that long.
        /// </summary>
        public static DateTime LastPlayTime;
        public static DateTime LastStageStartTime;

        /// <summary>
        /// MakeDefault sets this to DifficultyOptions.DefaultLevel, but a key absent on load gives
        /// 0.
        /// </summary>
        public static int DifficultyLevel;
        public static DateTime DifficultyUpdateTime;

        public static int LevelTryCount;

        /// <summary> 튜토리얼을 완료한 튜토리얼 종류 문자열을 담아두는 리스트 </summary>
        public static List<string> Tutorial = new List<string>();
        public static string LastVisitStoryId;

        /// <summary>
        /// Two-level map from a key and a character id to placement data. It is saved as a flat
        /// array of Key1/Key2/Value objects and rebuilt entry by entry on load.
        /// </summary>
        public static Melvezo.Dictionary<string, string, Character.ArrangementInfo> CharacterArrangementInfo =
                new Melvezo.Dictionary<string, string, Character.ArrangementInfo>();

        /// <summary>
        /// DateTime.MinValue stands for an ad never watched. Both MakeDefault and an absent key on
        /// load give that value.
        /// </summary>
        public static DateTime LastWatchTimeForMailBoxAd;
        public static DateTime LastWatchTimeForTodoListAd;
        public static DateTime LastWatchTimeForBonusHeartAd;
        public static DateTime LastWatchTimeForInterstitialAd;
        public static DateTime LastWatchTimeForStageStartBonusAd;
        /// <summary>
        /// Saved under the key LastWatchTimeForStageResultBonusAd rather than under its own name,
        /// and both Serialize and Deserialize use that key. Renaming the key on only one side would
        /// drop the saved value.
        /// </summary>
        public static DateTime LastWatchTimeForStageDoubleRewardAd;

        public static int MailBoxAdWatchCount;
        public static int TodoListAdWatchCount;
        public static int DoubleBonusRewardAdWatchCount;

        /// <summary>
        /// Cooldown spans are saved as their tick count. For example, 30 minutes is 1800 s ×
        /// 10,000,000 ticks, so it is saved as 18,000,000,000.
        /// </summary>
        public static TimeSpan BonusHeartAdCoolTime;
        public static TimeSpan InterstitialAdCoolTime;

        public static DateTime LastHeartUseTime;

        public static DateTime LastSpecialOfferTime;
        public static DateTime NextSpecialOfferTime;
        public static DateTime LastBillingTime;

        public static string LastSpecialOfferId;
        public static TimeSpan LastSpecialOfferDuration;
        public static DateTime LastAutoPopSpecialOfferDate;

        /// <summary>
        /// Null when no group is set. MakeDefault clears it to null, and an absent key also reads
        /// as null.
        /// </summary>
        public static string RepeatStageGroup;
        public static int RepeatStageUnlockedMainStageNumber;
        public static bool RepeatStageCountDownStarted;
        public static DateTime RepeatStageEndTime;
        /// <summary>
        /// MakeDefault starts this at 1, while an absent key on load gives 0.
        /// </summary>
        public static int RepeatStageCurrent;
        public static int RepeatStageLast;
        public static bool IsOnCutsceneAutoPlay;

        /// <summary>
        /// Both maps are keyed by an int. LocalPushTimes holds only a date per key, while
        /// LocalPushes holds the full LocalPush record: date, string key, two arguments and badge
        /// number.
        /// </summary>
        public static Dictionary<int, DateTime> LocalPushTimes = new Dictionary<int, DateTime>();
        public static Dictionary<int, LocalPush> LocalPushes = new Dictionary<int, LocalPush>();

        public static bool UseStageBonus;
        /// <summary>
        /// Saved and loaded with the EnumInt writer and reader pair, so the two sides must stay
        /// matched.
        /// </summary>
        public static BonusType StageBonusType;

        public static DateTime LastFacebookSuggestTime;
        public static int FacebookSuggestCount;

        public static string LastPlayedNonstopEventSeason;
        public static DateTime LastUpdateRecommendedTime;

        /// <summary>
        /// Per-key event progress. Its key must be present in a loaded file, because Deserialize
        /// reads it with PropertyName rather than a Try form.
        /// </summary>
        public static Dictionary<string, NonstopEventDataManager.EventProgressData> NonstopEventProgress = new Dictionary<string, NonstopEventDataManager.EventProgressData>();
        /// <summary>
        /// This set and ShownMailIds are written as whole collections and read back into the
        /// existing set objects.
        /// </summary>
        public static HashSet<string> ReceivedNonstopEventRewards = new HashSet<string>();
        public static DateTime InfiniteHeartEndTime;
        public static DateTime LastAutoPopNonstopEventDate;

        public static string PiggyBankProductId;
        public static DateTime PiggyBankExpireTime;
        public static DateTime NextPiggyBankTime;
        public static DateTime LastPiggyBankAutoPopupTime;
        public static int PiggyBankExpiredCount;
        public static bool IsPiggyBankASoldOut;
        public static bool IsPiggyBankATimerInitialized;
        public static bool IsPiggyBankBTimerInitialized;
        
        public static bool IsFullPiggyBankPopupped;

        /// <summary>
        /// A TimeSpan saved as ticks. It is zero after MakeDefault and when the key is absent on
        /// load.
        /// </summary>
        public static TimeSpan TimeAdjustForDev;

        public static bool IsEvaluated;

        /// <summary>
        /// The battery pack fields mirror the heart fields: the count defaults to 5, the charge
        /// time is raw UTC ticks, and the ad cooldown is saved as ticks.
        /// </summary>
        public static int BatteryPackCount;
        public static long LastBatteryPackChargeTick;
        public static bool ReserveBatteryPackUse;
        public static DateTime LastBatteryPackUseTime;
        public static DateTime LastWatchTimeForBonusBatteryPackAd;
        public static TimeSpan BonusBatteryPackAdCoolTime;

        public static DateTime LastButterflyCollectingEventDialogDisplayedTime;
        
        public static bool TailorClassPopupShown;
        
        public static bool BoosterUpdateNotice;
        public static HashSet<long> ShownMailIds = new HashSet<long>();
        public static bool HapticMute;
        public static bool IsLocalPushEnabled;
        public static DateTime InfiniteBoosterRocketAndButterflyEndTime;
        public static DateTime InfiniteBoosterBombEndTime;
        public static DateTime InfiniteBoosterCubeEndTime;
        public static bool IsEvalutionReserved;
        public static int LocalPushVersion;
        public static bool IsLoadingFinished;

        public static string LastLimitedOfferId;
        public static TimeSpan LastLimitedOfferDuration;
        public static DateTime LastAutoPopLimitedOfferDate;
        public static DateTime LastLimitedOfferTime;
        public static DateTime NextLimitedOfferTime;
        /// <summary>
        /// Holds -1 on a fresh save and when the key is absent on load.
        /// </summary>
        public static int LastPlayedNonstopEventGroup;

        public override string SavePath => "Storage.json";
        /// <summary>
        /// Deserialize ignores any file whose loaded version differs from this number and calls
        /// MakeDefault instead. Raising it therefore resets all state saved in this file on the
        /// next load.
        /// </summary>
        public override int SaveFormatVersion => 1;
        public override bool IOSBackupFlag => false;

        public BasicStorage()
        {
            // Turns on the base class's indented format option for the written JSON.
            UseIndentedFormat = true;
        }

        /// <summary>
        /// Calls the base first, then assigns fresh values. Collections are cleared in place rather
        /// than replaced, so code holding references to them sees them empty. Not every field is
        /// assigned here: SoundMute, BGMMute, HapticMute, Npsn and UseStageBonus keep their current
        /// values.
        /// </summary>
        public override void MakeDefault()
        {
            base.MakeDefault();

            LangCode = GetDefaultLangCode();
            HeartCount = 5;
            // Heart recharge timing starts from the current UTC tick count.
            LastHeartChargeTick = DateTime.UtcNow.Ticks;

            ContinuousPlayedStageId = String.Empty;
            ContinuousStageFailed = 0;
            AccumulatedStageFailed = 0;
            LastPlayTime = DateTime.Now.ToClockTime();

            DifficultyLevel = DifficultyOptions.DefaultLevel;
            DifficultyUpdateTime = DateTime.Now.ToClockTime();

            LevelTryCount = 0;

            Tutorial.Clear();
            // GetLastVisitRegionId maps this default story id to a region. A file without the key
            // loads null here instead.
            LastVisitStoryId = "JamieHouse";

            CharacterArrangementInfo.Clear();

            LastWatchTimeForMailBoxAd = DateTime.MinValue;
            LastWatchTimeForTodoListAd = DateTime.MinValue;
            LastWatchTimeForBonusHeartAd = DateTime.MinValue;
            LastWatchTimeForInterstitialAd = DateTime.MinValue;
            LastWatchTimeForStageStartBonusAd = DateTime.MinValue;
            LastWatchTimeForStageDoubleRewardAd = DateTime.MinValue;

            MailBoxAdWatchCount = 0;
            TodoListAdWatchCount = 0;
            DoubleBonusRewardAdWatchCount = 0;

            BonusHeartAdCoolTime = TimeSpan.Zero;
            InterstitialAdCoolTime = TimeSpan.Zero;

            ReserveHeartUse = false;
            LastStageStartTime = DateTime.Now.ToClockTime();
            LastHeartUseTime = DateTime.Now.ToClockTime();

            // The offer and billing times start one year before now instead of at
            // DateTime.MinValue, which the ad watch times use.
            LastSpecialOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            NextSpecialOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            LastBillingTime = DateTime.Now.AddYears(-1).ToClockTime();

            LastSpecialOfferId = string.Empty;
            LastSpecialOfferDuration = TimeSpan.Zero;
            LastAutoPopSpecialOfferDate = DateTime.Now.AddYears(-1).ToClockTime();

            RepeatStageGroup = null;
            RepeatStageUnlockedMainStageNumber = 0;
            RepeatStageCountDownStarted = false;
            RepeatStageEndTime = DateTime.MinValue;
            // The counter starts at 1 here, while the saved-file default for this field is 0.
            RepeatStageCurrent = 1;
            RepeatStageLast = 0;

            IsOnCutsceneAutoPlay = false;

            LocalPushTimes.Clear();
            LocalPushes.Clear();

            StageBonusType = BonusType.None;
            LastFacebookSuggestTime = DateTime.MinValue;
            FacebookSuggestCount = 0;
            LastPlayedNonstopEventSeason = string.Empty;
            // Set one month back, not one year like the offer times, and without ToClockTime.
            LastUpdateRecommendedTime = DateTime.Now.AddMonths(-1);

            NonstopEventProgress.Clear();

            ReceivedNonstopEventRewards.Clear();
            InfiniteHeartEndTime = DateTime.MinValue;
            LastAutoPopNonstopEventDate = DateTime.MinValue;
            PiggyBankProductId = string.Empty;
            PiggyBankExpireTime = DateTime.MinValue;
            NextPiggyBankTime = DateTime.MinValue;
            LastPiggyBankAutoPopupTime = DateTime.MinValue;
            PiggyBankExpiredCount = 0;
            IsPiggyBankASoldOut = false;
            IsPiggyBankATimerInitialized = false;
            IsPiggyBankBTimerInitialized = false;
            IsFullPiggyBankPopupped = false;

            TimeAdjustForDev = TimeSpan.Zero;
            IsEvaluated = false;

            // Battery packs start like hearts: a count of 5 and a charge tick taken from UtcNow.
            BatteryPackCount = 5;
            LastBatteryPackChargeTick = DateTime.UtcNow.Ticks;
            ReserveBatteryPackUse = false;
            LastBatteryPackUseTime = DateTime.Now.ToClockTime();
            LastWatchTimeForBonusBatteryPackAd = DateTime.MinValue;
            BonusBatteryPackAdCoolTime = TimeSpan.Zero;

            LastButterflyCollectingEventDialogDisplayedTime = DateTime.MinValue;
            
            TailorClassPopupShown = false;

            BoosterUpdateNotice = false;
            ShownMailIds.Clear();
            // Local push starts enabled, the same true value Deserialize uses when the key is
            // absent.
            IsLocalPushEnabled = true;
            InfiniteBoosterRocketAndButterflyEndTime = DateTime.MinValue;
            InfiniteBoosterBombEndTime = DateTime.MinValue;
            InfiniteBoosterCubeEndTime = DateTime.MinValue;

            IsEvalutionReserved = false;
            LocalPushVersion = 0;
            IsLoadingFinished = false;

            LastLimitedOfferId = string.Empty;
            LastLimitedOfferDuration = TimeSpan.Zero;
            LastAutoPopLimitedOfferDate = DateTime.Now.AddYears(-1).ToClockTime();
            LastLimitedOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            NextLimitedOfferTime = DateTime.Now.AddYears(-1).ToClockTime();
            // -1 is the fresh value, and Deserialize uses the same value when the key is absent.
            LastPlayedNonstopEventGroup = -1;
        }

        /// <summary>
        /// Writes one JSON object whose key order Deserialize follows. DateTimes go through
        /// ToBinary, TimeSpans through Ticks, and enums through the Enum or EnumInt helpers.
        /// Dictionaries become arrays of small objects holding their keys and values.
        /// </summary>
        protected override void Serialize(Newtonsoft.Json.JsonWriter w)
        {
            w.StartObject();

            w.Property("LangCode", LangCode);

            w.Property("SoundMute", SoundMute);
            w.Property("BGMMute", BGMMute);

            w.Property("HeartCount", HeartCount);
            w.Property("LastHeartChargeTick", LastHeartChargeTick);

            w.Property("ContinuousPlayedStageId", ContinuousPlayedStageId);
            w.Property("ContinuousStageFailed", ContinuousStageFailed);
            w.Property("AccumulatedStageFailed", AccumulatedStageFailed);
            w.Property("LastPlayTime", LastPlayTime.ToBinary());

            w.Property("DifficultyLevel", DifficultyLevel);
            w.Property("DifficultyUpdateTime", DifficultyUpdateTime.ToBinary());

            w.Property("LevelTryCount", LevelTryCount);

            // The Tutorial list is written as a JSON array of strings.
            w.Property("Tutorial", Tutorial);

            w.Property("LastVisitStoryId", LastVisitStoryId);

            // Flattens the two-level dictionary into one object per inner pair, in the form {Key1,
            // Key2, Value{UseCellCenter, Position{X, Y}, Direction}}. If outer key A holds
            // characters c1 and c2, two objects are written, and both carry Key1 A.
            w.StartArrayProperty("CharacterArrangementInfo");
            foreach (var list1 in CharacterArrangementInfo.Raw.Keys)
                foreach (var list2 in CharacterArrangementInfo.Raw[list1])
                {
                    w.StartObject();
                    w.Property("Key1", list1);
                    w.Property("Key2", list2.Key);
                    w.StartObjectProperty("Value");
                    w.Property("UseCellCenter", list2.Value.UseCellCenter);
                    w.StartObjectProperty("Position");
                    w.Property("X", list2.Value.Position.x);
                    w.Property("Y", list2.Value.Position.y);
                    // Each End closes the innermost open object. This one closes Position, the
                    // next closes Value, and the last closes the entry.
                    w.End();
                    w.PropertyEnum("Direction", list2.Value.Direction);
                    w.End();
                    w.End();
                }

            // Closes the CharacterArrangementInfo array.
            w.End();

            w.Property("ReserveHeartUse", ReserveHeartUse);
            w.Property("LastStageStartTime", LastStageStartTime.ToBinary());

            w.Property("LastWatchTimeForMailBoxAd", LastWatchTimeForMailBoxAd.ToBinary());
            w.Property("LastWatchTimeForTodoListAd", LastWatchTimeForTodoListAd.ToBinary());
            w.Property("LastWatchTimeForBonusHeartAd", LastWatchTimeForBonusHeartAd.ToBinary());
            w.Property("LastWatchTimeForInterstitialAd", LastWatchTimeForInterstitialAd.ToBinary());
            w.Property("LastWatchTimeForStageStartBonusAd", LastWatchTimeForStageStartBonusAd.ToBinary());
            w.Property("LastWatchTimeForStageResultBonusAd", LastWatchTimeForStageDoubleRewardAd.ToBinary());

            w.Property("LastHeartUseTime", LastHeartUseTime.ToBinary());

            w.Property("LastSpecialOfferTime", LastSpecialOfferTime.ToBinary());
            w.Property("NextSpecialOfferTime", NextSpecialOfferTime.ToBinary());
            w.Property("LastBillingTime", LastBillingTime);

            w.Property("MailBoxAdWatchCount", MailBoxAdWatchCount);
            w.Property("TodoListAdWatchCount", TodoListAdWatchCount);
            w.Property("DoubleBonusRewardAdWatchCount", DoubleBonusRewardAdWatchCount);

            w.Property("BonusHeartAdCoolTime", BonusHeartAdCoolTime.Ticks);
            w.Property("InterstitialAdCoolTime", InterstitialAdCoolTime.Ticks);

            w.Property("LastSpecialOfferId", LastSpecialOfferId);
            w.Property("LastSpecialOfferDuration", LastSpecialOfferDuration.Ticks);
            w.Property("LastAutoPopSpecialOfferDate", LastAutoPopSpecialOfferDate.ToBinary());

            w.Property("RepeatStageGroup", RepeatStageGroup);
            w.Property("RepeatStageUnlockedMainStageNumber", RepeatStageUnlockedMainStageNumber);
            w.Property("RepeatStageCountDownStarted", RepeatStageCountDownStarted);
            w.Property("RepeatStageEndTime", RepeatStageEndTime.ToBinary());
            w.Property("RepeatStageCurrent", RepeatStageCurrent);
            w.Property("RepeatStageLast", RepeatStageLast);

            w.Property("IsOnCutsceneAutoPlay", IsOnCutsceneAutoPlay);

            // Each LocalPushTimes entry becomes {Key, Value}, with Value as the ToBinary long.
            w.StartArrayProperty("LocalPushTimes");
            foreach (var x in LocalPushTimes)
            {
                w.StartObject();
                w.Property("Key", x.Key);
                w.Property("Value", x.Value.ToBinary());
                w.End();
            }
            w.End();

            // LocalPushes entries are flat: the int key sits beside the record's own fields, not
            // in a nested Value object, and Deserialize reads them the same way.
            w.StartArrayProperty("LocalPushes");
            foreach (var x in LocalPushes)
            {
                w.StartObject();
                w.Property("Key", x.Key);
                w.Property("Date", x.Value.Date.ToBinary());
                w.Property("StrKey", x.Value.StrKey);
                w.Property("Arg1", x.Value.Arg1);
                w.Property("Arg2", x.Value.Arg2);
                w.Property("BadgeNumber", x.Value.BadgeNumber);
                w.End();
            }
            w.End();

            w.PropertyEnumInt("StageBonusType", StageBonusType);

            w.Property("LastFacebookSuggestTime", LastFacebookSuggestTime.ToBinary());
            w.Property("FacebookSuggestCount", FacebookSuggestCount);
            w.Property("LastPlayedNonstopEventSeason", LastPlayedNonstopEventSeason);
            w.Property("LastUpdateRecommendedTime", LastUpdateRecommendedTime.ToBinary());

            // Each progress entry becomes {Key, Value{...}}. The two End calls close Value and
            // then the entry.
            w.StartArrayProperty("NonstopEventProgress");
            foreach (var x in NonstopEventProgress)
            {
                w.StartObject();
                w.Property("Key", x.Key);
                w.StartObjectProperty("Value");
                w.Property("Phase", x.Value.Phase);
                w.Property("Level", x.Value.Level);
                w.Property("Group", x.Value.Group);
                w.Property("IsStageCleared", x.Value.IsStageCleared);
                w.Property("IsStageFailed", x.Value.IsStageFailed);
                w.Property("IsAllCompleted", x.Value.IsAllCompleted);
                w.Property("IsEndNoticeShown", x.Value.IsEndNoticeShown);
                w.End();
                w.End();
            }
            w.End();

            // The whole reward set is written as one JSON array.
            w.Property("ReceivedNonstopEventRewards", ReceivedNonstopEventRewards);
            w.Property("InfiniteHeartEndTime", InfiniteHeartEndTime.ToBinary());
            w.Property("LastAutoPopNonstopEventDate", LastAutoPopNonstopEventDate.ToBinary());
            w.Property("PiggyBankProductId", PiggyBankProductId);
            w.Property("PiggyBankExpireTime", PiggyBankExpireTime.ToBinary());
            w.Property("NextPiggyBankTime", NextPiggyBankTime.ToBinary());
            w.Property("LastPiggyBankAutoPopupTime", LastPiggyBankAutoPopupTime.ToBinary());
            w.Property("PiggyBankExpiredCount", PiggyBankExpiredCount);
            w.Property("IsPiggyBankASoldOut", IsPiggyBankASoldOut);
            w.Property("IsPiggyBankATimerInitialized", IsPiggyBankATimerInitialized);
            w.Property("IsPiggyBankBTimerInitialized", IsPiggyBankBTimerInitialized);
            w.Property("IsFullPiggyBankPopupped", IsFullPiggyBankPopupped);
            w.Property("TimeAdjustForDev", TimeAdjustForDev.Ticks);
            w.Property("IsEvaluated", IsEvaluated);
            
            w.Property("BatteryPackCount", BatteryPackCount);
            w.Property("LastBatteryPackChargeTick", LastBatteryPackChargeTick);
            w.Property("ReserveBatteryPackUse", ReserveBatteryPackUse);
            w.Property("LastBatteryPackUseTime", LastBatteryPackUseTime.ToBinary());
            w.Property("LastWatchTimeForBonusBatteryPackAd", LastWatchTimeForBonusBatteryPackAd.ToBinary());
            w.Property("BonusBatteryPackAdCoolTime", BonusBatteryPackAdCoolTime.Ticks);

            w.Property("LastButterflyCollectingEventDialogDisplayedTime", LastButterflyCollectingEventDialogDisplayedTime.ToBinary());
            
            w.Property("TailorClassPopupShown", TailorClassPopupShown);
            
            w.Property("BoosterUpdateNotice", BoosterUpdateNotice);
            w.Property("HapticMute", HapticMute);
            
            w.Property("ShownMailIds", ShownMailIds);
            
            w.Property("IsLocalPushEnabled", IsLocalPushEnabled);
            w.Property("InfiniteBoosterRocketAndButterflyEndTime", InfiniteBoosterRocketAndButterflyEndTime.ToBinary());
            w.Property("InfiniteBoosterBombEndTime", InfiniteBoosterBombEndTime.ToBinary());
            w.Property("InfiniteBoosterCubeEndTime", InfiniteBoosterCubeEndTime.ToBinary());
            w.Property("IsEvalutionReserved", IsEvalutionReserved);
            w.Property("LocalPushVersion", LocalPushVersion);
            w.Property("IsLoadingFinished", IsLoadingFinished);

            w.Property("LastLimitedOfferId", LastLimitedOfferId);
            w.Property("LastLimitedOfferDuration", LastLimitedOfferDuration.Ticks);
            w.Property("LastAutoPopLimitedOfferDate", LastAutoPopLimitedOfferDate.ToBinary());
            w.Property("LastLimitedOfferTime", LastLimitedOfferTime.ToBinary());
            w.Property("NextLimitedOfferTime", NextLimitedOfferTime.ToBinary());
            w.Property("LastPlayedNonstopEventGroup", LastPlayedNonstopEventGroup);
            // Closes the root object opened at the start.
            w.End();
        }

        /// <summary>
        /// Reads keys in the same order Serialize writes them, since the JsonReader only moves
        /// forward. Try forms take the given default when the key is absent. Plain Property and
        /// PropertyName calls expect the key to be there.
        /// </summary>
        protected override void Deserialize(Newtonsoft.Json.JsonReader r)
        {
            // A file with another format version is not read at all: every field gets its
            // MakeDefault value and the method returns.
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();

            // An absent language falls back to the system language string, the same value
            // MakeDefault uses.
            r.TryProperty("LangCode", out LangCode, GetDefaultLangCode());

            r.TryProperty("SoundMute", out SoundMute, false);
            r.TryProperty("BGMMute", out BGMMute, false);

            r.TryProperty("HeartCount", out HeartCount, 5);
            r.TryProperty("LastHeartChargeTick", out LastHeartChargeTick, DateTime.UtcNow.Ticks);

            // These three are read with no default, so every file must contain them; Serialize
            // always writes them.
            r.Property("ContinuousPlayedStageId", out ContinuousPlayedStageId);
            r.Property("ContinuousStageFailed", out ContinuousStageFailed);
            r.Property("AccumulatedStageFailed", out AccumulatedStageFailed);

            // DropProperty consumes a key that Serialize does not write and that has no field
            // here. This lets the forward-only reader move past that key when a file contains it,
            // and the same applies to every DropProperty below.
            r.DropProperty("LastPurchaseTime");

            // Absent times fall back to DateTime.MinValue here, not to the current time that
            // MakeDefault uses.
            r.TryPropertyFromLong("LastPlayTime", out LastPlayTime, DateTime.MinValue);

            r.TryProperty("DifficultyLevel", out DifficultyLevel, 0);
            r.TryPropertyFromLong("DifficultyUpdateTime", out DifficultyUpdateTime, DateTime.MinValue);

            r.DropProperty("IsFirstTry");

            r.DropProperty("TotalLevelFailOrGiveUpCount");
            r.TryProperty("LevelTryCount", out LevelTryCount, 0);

            // Reads the string array into the existing Tutorial list.
            r.Property("Tutorial", Tutorial);

            // An absent id loads as null, which GetLastVisitRegionId turns into an empty region
            // id.
            r.TryProperty("LastVisitStoryId", out LastVisitStoryId, null);

            // The whole block is skipped when the key is absent. Otherwise entries are read until
            // the array ends, and each one is added to the static dictionary.
            if (r.TryPropertyName("CharacterArrangementInfo"))
            {
                r.StartArray();
                while (r.TryEndArray() == false)
                {
                    r.StartObject();
                    r.Property("Key1", out string list1);
                    r.Property("Key2", out string list2);
                    var arrangementInfo = new Character.ArrangementInfo();
                    r.PropertyName("Value");
                    r.StartObject();
                    // An entry without UseCellCenter takes the else branch and gets UseCellCenter
                    // true, while a stored false stays false. Both branches then read Position the
                    // same way. For example, an entry with Position {X 2, Y 3} and no flag loads
                    // as UseCellCenter true at (2, 3).
                    if (r.TryProperty("UseCellCenter", out arrangementInfo.UseCellCenter, false))
                    {
                        r.PropertyName("Position");
                        r.StartObject();
                        r.Property("X", out arrangementInfo.Position.x);
                        r.Property("Y", out arrangementInfo.Position.y);
                        r.EndObject();
                    }
                    else
                    {
                        arrangementInfo.UseCellCenter = true;
                        r.PropertyName("Position");
                        r.StartObject();
                        r.Property("X", out arrangementInfo.Position.x);
                        r.Property("Y", out arrangementInfo.Position.y);
                        r.EndObject();
                    }
                    r.PropertyEnum("Direction", out arrangementInfo.Direction);
                    r.EndObject();
                    r.EndObject();
                    BasicStorage.CharacterArrangementInfo.Add(list1, list2, arrangementInfo);
                }
            }

            // ReserveHeartUse is read with no default, so the key must be present.
            r.Property("ReserveHeartUse", out ReserveHeartUse);
            r.TryPropertyFromLong("LastStageStartTime", out LastStageStartTime, DateTime.MinValue);

            r.TryPropertyFromLong("LastWatchTimeForMailBoxAd", out LastWatchTimeForMailBoxAd, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForTodoListAd", out LastWatchTimeForTodoListAd, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForBonusHeartAd", out LastWatchTimeForBonusHeartAd, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForInterstitialAd", out LastWatchTimeForInterstitialAd, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForStageStartBonusAd", out LastWatchTimeForStageStartBonusAd, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForStageResultBonusAd", out LastWatchTimeForStageDoubleRewardAd, DateTime.MinValue);

            r.TryPropertyFromLong("LastHeartUseTime", out LastHeartUseTime, DateTime.MinValue);

            r.TryPropertyFromLong("LastSpecialOfferTime", out LastSpecialOfferTime, DateTime.MinValue);
            r.DropProperty("LastSpecialOfferBuyTime");
            r.TryPropertyFromLong("NextSpecialOfferTime", out NextSpecialOfferTime, DateTime.MinValue);

            r.TryPropertyFromLong("LastBillingTime", out LastBillingTime, DateTime.MinValue);

            r.TryProperty("MailBoxAdWatchCount", out MailBoxAdWatchCount, 0);
            r.TryProperty("TodoListAdWatchCount", out TodoListAdWatchCount, 0);
            r.TryProperty("DoubleBonusRewardAdWatchCount", out DoubleBonusRewardAdWatchCount, 0);

            // Cooldowns are rebuilt from their tick counts, and an absent key gives TimeSpan.Zero.
            r.TryPropertyFromLong("BonusHeartAdCoolTime", out BonusHeartAdCoolTime, TimeSpan.Zero);
            r.TryPropertyFromLong("InterstitialAdCoolTime", out InterstitialAdCoolTime, TimeSpan.Zero);

            // An absent offer id loads as null, while MakeDefault sets an empty string, so code
            // reading this field can meet either value.
            r.TryProperty("LastSpecialOfferId", out LastSpecialOfferId, null);
            r.TryPropertyFromLong("LastSpecialOfferDuration", out LastSpecialOfferDuration, TimeSpan.Zero);
            r.TryPropertyFromLong("LastAutoPopSpecialOfferDate", out LastAutoPopSpecialOfferDate, DateTime.MinValue);

            r.DropProperty("LastSpecialOfferPIds");
            r.DropProperty("SpecialOfferShownIds");

            r.TryProperty("RepeatStageGroup", out RepeatStageGroup, null);
            r.TryProperty("RepeatStageUnlockedMainStageNumber", out RepeatStageUnlockedMainStageNumber, 0);
            r.TryProperty("RepeatStageCountDownStarted", out RepeatStageCountDownStarted, false);
            r.TryPropertyFromLong("RepeatStageEndTime", out RepeatStageEndTime, DateTime.MinValue);
            r.TryProperty("RepeatStageCurrent", out RepeatStageCurrent, 0);
            r.TryProperty("RepeatStageLast", out RepeatStageLast, 0);

            r.TryProperty("IsOnCutsceneAutoPlay", out IsOnCutsceneAutoPlay, false);

            r.DropProperty("ScreenshotLogoPos");

            // LocalPushTimes is cleared and refilled only when its key is present. If the key is
            // absent, the current contents stay as they are.
            if (r.TryPropertyName("LocalPushTimes"))
            {
                LocalPushTimes.Clear();
                r.StartArray();
                while (r.TryEndArray() == false)
                {
                    // The pair from Pair() is filled through out parameters, then added to the
                    // dictionary.
                    var pair = LocalPushTimes.Pair();
                    r.StartObject();
                    r.Property("Key", out pair.Key);
                    r.PropertyFromLong("Value", out pair.Value);
                    r.EndObject();
                    LocalPushTimes.Add(pair);
                }
            }

            // The lambda gets each pair, gives it a new LocalPush, fills it from the entry and
            // returns it. Date is read from its ToBinary long. BadgeNumber is optional and
            // defaults to 0.
            r.TryProperty("LocalPushes", LocalPushes, p =>
            {
                p.Value = new LocalPush();
                r.Property("Key", out p.Key);
                r.PropertyFromLong("Date", out p.Value.Date);
                r.Property("StrKey", out p.Value.StrKey);
                r.Property("Arg1", out p.Value.Arg1);
                r.Property("Arg2", out p.Value.Arg2);
                r.TryProperty("BadgeNumber", out p.Value.BadgeNumber, 0);
                return p;
            });

            r.DropProperty("BonusActionCount");

            // The enum is read as an int, and an absent key gives BonusType.None.
            r.TryPropertyEnumInt("StageBonusType", out StageBonusType, BonusType.None);

            r.TryPropertyFromLong("LastFacebookSuggestTime", out LastFacebookSuggestTime, DateTime.MinValue);
            r.TryProperty("FacebookSuggestCount", out FacebookSuggestCount, 0);
            r.TryProperty("LastPlayedNonstopEventSeason", out LastPlayedNonstopEventSeason, string.Empty);
            r.TryPropertyFromLong("LastUpdateRecommendedTime", out LastUpdateRecommendedTime, DateTime.MinValue);

            // Cleared before reading. Unlike LocalPushTimes, this key is required, because
            // PropertyName is used here without a Try form.
            NonstopEventProgress.Clear();
            r.PropertyName("NonstopEventProgress");
            r.StartArray();
            while (r.TryEndArray() == false)
            {
                var pair = NonstopEventProgress.Pair();
                pair.Value = new NonstopEventDataManager.EventProgressData();
                r.StartObject();
                r.Property("Key", out pair.Key);
                r.PropertyName("Value");
                r.StartObject();
                r.Property("Phase", out pair.Value.Phase);
                r.Property("Level", out pair.Value.Level);
                r.Property("Group", out pair.Value.Group);
                r.Property("IsStageCleared", out pair.Value.IsStageCleared);
                r.Property("IsStageFailed", out pair.Value.IsStageFailed);
                r.Property("IsAllCompleted", out pair.Value.IsAllCompleted);
                // An entry without IsEndNoticeShown loads with it set to true. The other flags in
                // the entry have no default and must be present.
                r.TryProperty("IsEndNoticeShown", out pair.Value.IsEndNoticeShown, true);
                r.EndObject();
                r.EndObject();
                NonstopEventProgress.Add(pair);
            }

            r.TryProperty("ReceivedNonstopEventRewards", ReceivedNonstopEventRewards);
            r.TryPropertyFromLong("InfiniteHeartEndTime", out InfiniteHeartEndTime, DateTime.MinValue);
            r.TryPropertyFromLong("LastAutoPopNonstopEventDate", out LastAutoPopNonstopEventDate, DateTime.MinValue);

            r.TryProperty("PiggyBankProductId", out PiggyBankProductId, string.Empty);
            r.TryPropertyFromLong("PiggyBankExpireTime", out PiggyBankExpireTime, DateTime.MinValue);
            r.DropProperty("LastPiggyBankBuyTime");
            r.TryPropertyFromLong("NextPiggyBankTime", out NextPiggyBankTime, DateTime.MinValue);
            r.TryPropertyFromLong("LastPiggyBankAutoPopupTime", out LastPiggyBankAutoPopupTime, DateTime.MinValue);
            r.TryProperty("PiggyBankExpiredCount", out PiggyBankExpiredCount, 0);
            r.TryProperty("IsPiggyBankASoldOut", out IsPiggyBankASoldOut, false);
            r.TryProperty("IsPiggyBankATimerInitialized", out IsPiggyBankATimerInitialized, false);
            r.TryProperty("IsPiggyBankBTimerInitialized", out IsPiggyBankBTimerInitialized, false);
            r.TryProperty("IsFullPiggyBankPopupped", out IsFullPiggyBankPopupped, false);

            r.DropProperty("IsOldLocalPushCleared");
                
            r.TryPropertyFromLong("TimeAdjustForDev", out TimeAdjustForDev, TimeSpan.Zero);
            r.TryProperty("IsEvaluated", out IsEvaluated, false);
            
            r.TryProperty("BatteryPackCount", out BatteryPackCount, 5);
            // An absent charge tick starts the battery recharge from the current UTC time, as for
            // hearts.
            r.TryProperty("LastBatteryPackChargeTick", out LastBatteryPackChargeTick, DateTime.UtcNow.Ticks);
            r.TryProperty("ReserveBatteryPackUse", out ReserveBatteryPackUse, false);
            r.TryPropertyFromLong("LastBatteryPackUseTime", out LastBatteryPackUseTime, DateTime.MinValue);
            r.TryPropertyFromLong("LastWatchTimeForBonusBatteryPackAd", out LastWatchTimeForBonusBatteryPackAd, DateTime.MinValue);
            r.TryPropertyFromLong("BonusBatteryPackAdCoolTime", out BonusBatteryPackAdCoolTime, TimeSpan.Zero);

            r.TryPropertyFromLong("LastButterflyCollectingEventDialogDisplayedTime", out LastButterflyCollectingEventDialogDisplayedTime, DateTime.MinValue);
            
            r.TryProperty("TailorClassPopupShown", out TailorClassPopupShown, false);
            
            r.DropProperty("TailorClassStartStage");

            r.TryProperty("BoosterUpdateNotice", out BoosterUpdateNotice, false);
            r.TryProperty("HapticMute", out HapticMute, false);

            r.TryProperty("ShownMailIds", ShownMailIds);
            r.TryProperty("IsLocalPushEnabled", out IsLocalPushEnabled, true);
            r.TryPropertyFromLong("InfiniteBoosterRocketAndButterflyEndTime", out InfiniteBoosterRocketAndButterflyEndTime, DateTime.MinValue);
            r.TryPropertyFromLong("InfiniteBoosterBombEndTime", out InfiniteBoosterBombEndTime, DateTime.MinValue);
            r.TryPropertyFromLong("InfiniteBoosterCubeEndTime", out InfiniteBoosterCubeEndTime, DateTime.MinValue);
            r.TryProperty("IsEvalutionReserved", out IsEvalutionReserved, false);
            r.TryProperty("LocalPushVersion", out LocalPushVersion, 0);
            r.TryProperty("IsLoadingFinished", out IsLoadingFinished, false);

            r.TryProperty("LastLimitedOfferId", out LastLimitedOfferId, null);
            r.TryPropertyFromLong("LastLimitedOfferDuration", out LastLimitedOfferDuration, TimeSpan.Zero);
            r.TryPropertyFromLong("LastAutoPopLimitedOfferDate", out LastAutoPopLimitedOfferDate, DateTime.MinValue);
            r.TryPropertyFromLong("LastLimitedOfferTime", out LastLimitedOfferTime, DateTime.MinValue);
            r.TryPropertyFromLong("NextLimitedOfferTime", out NextLimitedOfferTime, DateTime.MinValue);
            // -1 when the key is absent, the same value MakeDefault sets.
            r.TryProperty("LastPlayedNonstopEventGroup", out LastPlayedNonstopEventGroup, -1);
            // Closes the root object.
            r.EndObject();
        }

        /// <summary>
        /// Empty, so values are kept exactly as loaded, with no range checks on counts or times.
        /// </summary>
        protected override void Validate()
        {
        }

        /// <summary>
        /// Turns the stored string into the LangCode enum with a case-sensitive parse. A null or
        /// unrecognised string, or one that differs from a member name only in letter case, returns
        /// I18N.GetSystemLangCode() instead. The stored field is not changed either way.
        /// </summary>
        public static LangCode GetLangCode()
        {
            LangCode l;
            if (StringConv.TryParseEnum(LangCode, out l, ignoreCase: false))
                return l;
            return I18N.GetSystemLangCode();
        }

        /// <summary>
        /// Stores a new Npsn and saves the whole storage at once. Null or empty input, or the value
        /// already held, returns early without saving. Repeated calls with the same id therefore
        /// write only once.
        /// </summary>
        public static void UpdateNpsnAndResetProgress(string npsn)
        {
            if (string.IsNullOrEmpty(npsn) || Npsn == npsn)
                return;

            Npsn = npsn;
            Melvezo.StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// Removes any entry for the key and character id before adding, so the call either inserts
        /// or replaces. It then saves the whole file immediately, so each call costs one full
        /// write.
        /// </summary>
        public static void UpdateCharacterArrangementInfo(string key, string characterId, Character.ArrangementInfo arrangementInfo)
        {
            if (BasicStorage.CharacterArrangementInfo.Contains(key, characterId))
                BasicStorage.CharacterArrangementInfo.Remove(key, characterId);
            BasicStorage.CharacterArrangementInfo.Add(key, characterId, arrangementInfo);
            Melvezo.StorageModule.Save<BasicStorage>();
        }

        /// <summary>
        /// Returns an empty string when no story id is stored, as after loading a file without the
        /// key. Otherwise StoryStorage.GetCorrectedRegionId maps the story id to the region id that
        /// is returned.
        /// </summary>
        public static string GetLastVisitRegionId()
        {
            if (string.IsNullOrEmpty(BasicStorage.LastVisitStoryId))
                return string.Empty;
            return StoryStorage.GetCorrectedRegionId(BasicStorage.LastVisitStoryId);
        }

        /// <summary>
        /// Uses the enum member name from ToString, which is the form GetLangCode's case-sensitive
        /// parse expects. The default therefore parses back to the same language.
        /// </summary>
        private static string GetDefaultLangCode()
        {
            return I18N.GetSystemLangCode().ToString();
        }
    }
}
