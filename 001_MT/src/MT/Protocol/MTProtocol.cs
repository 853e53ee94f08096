/*
 * Declares the MT client/server message set. MTProtocol's constructor registers each message class
 * with a direction and two integers through the inherited Add, and the other classes define the
 * fields those messages carry. Within a class, unmarked fields form the request and [Reply] fields
 * form the response, as RegisterFriendsReq's own comments label them. Most classes derive from
 * SuccessRequestBase, either directly or through the unregistered bases PostReportReq,
 * DownloadSolidReq<T> and UploadSolidReq<T>. Each class with an SSE attribute here also has an Add
 * line, with ToServer paired to MessageDirection.ToServer and BiDir paired to Both.
 */
namespace MT.Protocol {
	using System;
	using System.Collections.Generic;

	using Melvezo;
	using Newtonsoft.Json;

	/// <summary>
	/// Holds no message data itself: its members are the constructor's Add table and two overridden
	/// properties.
	/// </summary>
	public class MTProtocol : SSEProtocol {
		/// <summary>
		/// Each integer pair is kept exactly as written. The first values all differ, but some
		/// second values recur: each Download/Upload pair for one solid shares one, as do
		/// StageStartedReqV2 and V3, the two heart mail messages, and DevAddItemReq with
		/// DevSetItemReq. The two empty-bodied classes both use 0 as their second value.
		/// </summary>
		public MTProtocol() {
			Add(typeof(LoginReq), MessageDirection.ToServer, -428710538, 483547199);
			Add(typeof(CancelMembershipReq), MessageDirection.ToServer, 1689688812, -702254431);
			Add(typeof(SyncReq), MessageDirection.ToServer, 323924189, 823215403);
			Add(typeof(SyncReqV2), MessageDirection.ToServer, -1864740573, 1854204389);
			Add(typeof(ProbeSolidTimestampsReq), MessageDirection.ToServer, -1753578918, 24137804);
			Add(typeof(DownloadStorySolidReq), MessageDirection.ToServer, 1854035645, 1595930223);
			Add(typeof(DownloadStoryCharacterSolidReq), MessageDirection.ToServer, -2113358948, 653860666);
			Add(typeof(DownloadStoryPropSolidReq), MessageDirection.ToServer, -1862540138, -2019900019);
			Add(typeof(DownloadCostumeSolidReq), MessageDirection.ToServer, -1584602797, -1297238811);
			Add(typeof(DownloadStashSolidReq), MessageDirection.ToServer, 547091184, 703385837);
			Add(typeof(UploadStorySolidReq), MessageDirection.ToServer, 1258718643, 1595930223);
			Add(typeof(UploadStoryCharacterSolidReq), MessageDirection.ToServer, 266262627, 653860666);
			Add(typeof(UploadStoryPropSolidReq), MessageDirection.ToServer, 2032715708, -2019900019);
			Add(typeof(UploadCostumeSolidReq), MessageDirection.ToServer, -1619288110, -1297238811);
			Add(typeof(UploadStashSolidReq), MessageDirection.ToServer, -2133421933, 703385837);
			Add(typeof(StageStartedReq), MessageDirection.ToServer, 2060540134, 1540294853);
			Add(typeof(StageStartedReqV2), MessageDirection.ToServer, 931646762, -1097324656);
			Add(typeof(StageStartedReqV3), MessageDirection.ToServer, 947498337, -1097324656);
			Add(typeof(ItemUsedReq), MessageDirection.ToServer, 1402974131, -1654833901);
			Add(typeof(StagePlayResultReq), MessageDirection.ToServer, 1234879467, 1131317150);
			Add(typeof(StagePlayResultReqV2), MessageDirection.ToServer, 1243646220, 272805232);
			Add(typeof(StarUsedReq), MessageDirection.ToServer, -247213719, -1528282716);
			Add(typeof(CostumeBoughtReq), MessageDirection.ToServer, 951749789, 1366341385);
			Add(typeof(StoryRewardedReq), MessageDirection.ToServer, -1296901719, -1671949861);
			Add(typeof(EventRewardedReq), MessageDirection.ToServer, -1669755090, -1404189877);
			Add(typeof(PhotoStudioPlayedReq), MessageDirection.ToServer, -75421793, 818971643);
			Add(typeof(AdWatchedReq), MessageDirection.ToServer, -763829854, -307379904);
			Add(typeof(EventHappened), MessageDirection.ToServer, 1164309919, -925393861);
			Add(typeof(RegisterFriendsReq), MessageDirection.ToServer, -224816070, 452726559);
			Add(typeof(FetchMailsReq), MessageDirection.ToServer, -361675101, 129712113);
			Add(typeof(TakeMailsReq), MessageDirection.ToServer, 1776010759, 473333922);
			Add(typeof(SendHeartAskingMailsReq), MessageDirection.ToServer, 1225736140, 2099595411);
			Add(typeof(SendHeartMailsReq), MessageDirection.ToServer, 591747549, 2099595411);
			Add(typeof(PreparePayReq), MessageDirection.ToServer, -982718763, -1774573790);
			Add(typeof(PayReq), MessageDirection.ToServer, 2072852185, 796509642);
			Add(typeof(RestoredPayReq), MessageDirection.ToServer, -1030093737, 119739336);
			Add(typeof(ReportPayFailReq), MessageDirection.ToServer, 1830850863, 384370650);
			Add(typeof(PurchaseReq), MessageDirection.ToServer, -233969991, 1383860939);
			Add(typeof(PurchaseCostumeReq), MessageDirection.ToServer, 2106981069, 976157991);
			Add(typeof(FirstDailyRewardReq), MessageDirection.ToServer, -454240511, -896834291);
			Add(typeof(BasicDailyRewardReq), MessageDirection.ToServer, -2025028931, -766770071);
			Add(typeof(CheckOfferwallReq), MessageDirection.ToServer, -325751893, 0);
			Add(typeof(ConsoleCommandReq), MessageDirection.ToServer, -1853719040, -1022640251);
			Add(typeof(DevAddItemReq), MessageDirection.ToServer, 1705323959, -1393250699);
			Add(typeof(DevSetItemReq), MessageDirection.ToServer, 1433314339, -1393250699);
			Add(typeof(DevSetStageReq), MessageDirection.ToServer, 804502661, -1878057900);
			Add(typeof(DevResetPlayRecordReq), MessageDirection.ToServer, -436052157, 0);
			Add(typeof(DevSetAttendanceTimeReq), MessageDirection.ToServer, 818956824, -362722246);
			Add(typeof(Echo), MessageDirection.Both, -1356588425, 1435477335);
		}

		/// <summary>
		/// Fixed identifiers handed to the SSEProtocol base. Version is a literal, separate from
		/// the ClientVersion and ProtocolVersion strings a LoginReq sends.
		/// </summary>
		public override string GameName => "MT";
		public override string Version => "0.080.04";
	}

	/// <summary>
	/// Login message: client identity, credentials, market, locale and device details go up. The
	/// reply returns a LoginResult, server name and time, a new-user flag and the user id.
	/// HeartCount here is the same int field the stage reports send.
	/// </summary>
	[SSE.ToServer] public class LoginReq : SuccessRequestBase {
		public string ClientVersion;
		public string ProtocolVersion;
		public string LoginKey;
		public string UserName;
		public string Secret;
		public string NpToken;
		public string WelvivikCode;
		public AccountLink AccountLink;
		public string Market;
		public string Country;
		public string CountryCode;
		public string Locale;
		public MT.Common.LangCode LangCode;
		public string OS;
		public string Device;
		public string Ip;
		public string AdId;
		public System.DateTime ClockTime;
		public int HeartCount;
		public string ProtocolFieldSignature;

		[Reply] public LoginResult Result;
		[Reply] public string ServerName;
		[Reply] public System.DateTime ServerTime;
		[Reply] public bool IsNewUser;
		[Reply] public bool IsUpdatedRecommended;
		[Reply] public long UserId;
		[Reply] public string SnsId;
		[Reply] public string Message;
	}

	/// <summary>
	/// Adds no request fields beyond the base class and replies with the resulting AccountState.
	/// </summary>
	[SSE.ToServer] public class CancelMembershipReq : SuccessRequestBase {
		[Reply] public AccountState AccountState;
	}

	/// <summary>
	/// Returns the whole server-side state in one reply: tables, stage progress, items, friends,
	/// mail, pay info and daily reward data.
	/// </summary>
	[SSE.ToServer] public class SyncReq : SuccessRequestBase {
		[Reply] public long LastPostReportId;
		[Reply] public List<MT.Common.PayItemRow> PayItems;
		[Reply] public List<MT.Common.StageAdjustRow> StageAdjusts;
		[Reply] public List<MT.Common.EventInfoRow> EventInfos;
		[Reply] public List<MT.Common.SpecialOfferRow> SpecialOffers;
		[Reply] public int MainStageNumber;
		[Reply] public int MainStageLimit;
		[Reply] public string RepeatStageGroup;
		[Reply] public List<MT.Common.ServerItem> TotalItems;
		[Reply] public string SnsId;
		[Reply] public List<MT.Common.Friend> Friends;
		[Reply] public List<MT.Common.Mail> Mails;
		[Reply] public MT.Common.InAppPayInfo InAppPayInfo;
		[Reply] public MT.Common.DailyRewardSolid DailyRewardSolid;
	}

	/// <summary>
	/// Registered as its own message rather than as a subclass of SyncReq. Its reply renames
	/// StageAdjusts to StageAdjustRows and adds StageFixRows, so code reading one reply cannot be
	/// reused unchanged for the other.
	/// </summary>
	[SSE.ToServer] public class SyncReqV2 : SuccessRequestBase {
		[Reply] public long LastPostReportId;
		[Reply] public List<MT.Common.PayItemRow> PayItems;
		[Reply] public List<MT.Common.StageAdjustRow> StageAdjustRows;
		[Reply] public List<MT.Common.StageFixRow> StageFixRows;
		[Reply] public List<MT.Common.EventInfoRow> EventInfos;
		[Reply] public List<MT.Common.SpecialOfferRow> SpecialOffers;
		[Reply] public int MainStageNumber;
		[Reply] public int MainStageLimit;
		[Reply] public string RepeatStageGroup;
		[Reply] public List<MT.Common.ServerItem> TotalItems;
		[Reply] public string SnsId;
		[Reply] public List<MT.Common.Friend> Friends;
		[Reply] public List<MT.Common.Mail> Mails;
		[Reply] public MT.Common.InAppPayInfo InAppPayInfo;
		[Reply] public MT.Common.DailyRewardSolid DailyRewardSolid;
	}

	/// <summary>
	/// The client sends counts describing its local story and costume data. The reply gives, for
	/// each solid kind, a timestamp and, for all but stash, an obsoleted flag; these five kinds
	/// match the five Download/Upload solid message pairs below.
	/// </summary>
	[SSE.ToServer] public class ProbeSolidTimestampsReq : SuccessRequestBase {
		public int StoryCurrentAreaNumber;
		public int StoryCurrentDayNumber;
		public int StoryCompletedDayQuestCount;
		public int StoryCharacterUnlockInfoCount;
		public int StoryPropChangeHistoryCount;
		public int CostumeWearCount;
		public int CostumeCollectCount;
		public int SeenCostumeCount;

		[Reply] public bool StorySolidObsoleted;
		[Reply] public System.DateTime StoryTimestamp;
		[Reply] public bool StoryCharacterSolidObsoleted;
		[Reply] public System.DateTime StoryCharacterTimestamp;
		[Reply] public bool StoryPropSolidObsoleted;
		[Reply] public System.DateTime StoryPropTimestamp;
		[Reply] public bool CostumeSolidObsoleted;
		[Reply] public System.DateTime CostumeTimestamp;
		/// <summary>
		/// Stash gets a timestamp only, with no obsoleted flag, and the request sends no stash
		/// count.
		/// </summary>
		[Reply] public System.DateTime StashTimestamp;
	}

	/// <summary>
	/// Generic base for the downloads: it has no request fields of its own, and the solid of type T
	/// comes back in the reply. It has no SSE attribute and no Add line; only its closed subclasses
	/// are registered.
	/// </summary>
	public class DownloadSolidReq<T> : SuccessRequestBase {
		[Reply] public T Solid;
	}

	/// <summary>
	/// Mirrors DownloadSolidReq&lt;T&gt;: the same T travels in the request instead, and the reply
	/// carries nothing beyond the base class.
	/// </summary>
	public class UploadSolidReq<T> : SuccessRequestBase {
		public T Solid;
	}

	/// <summary>
	/// These empty subclasses give each solid type its own registered class, since only closed
	/// types appear in the constructor.
	/// </summary>
	[SSE.ToServer] public class DownloadStorySolidReq : DownloadSolidReq<MT.Common.StorySolid> {}
	[SSE.ToServer] public class DownloadStoryCharacterSolidReq : DownloadSolidReq<MT.Common.StoryCharacterSolid> {}
	[SSE.ToServer] public class DownloadStoryPropSolidReq : DownloadSolidReq<MT.Common.StoryPropSolid> {}
	[SSE.ToServer] public class DownloadCostumeSolidReq : DownloadSolidReq<MT.Common.CostumeSolid> {}
	[SSE.ToServer] public class DownloadStashSolidReq : DownloadSolidReq<MT.Common.StashSolid> {}
	[SSE.ToServer] public class UploadStorySolidReq : UploadSolidReq<MT.Common.StorySolid> {}
	[SSE.ToServer] public class UploadStoryCharacterSolidReq : UploadSolidReq<MT.Common.StoryCharacterSolid> {}
	[SSE.ToServer] public class UploadStoryPropSolidReq : UploadSolidReq<MT.Common.StoryPropSolid> {}
	[SSE.ToServer] public class UploadCostumeSolidReq : UploadSolidReq<MT.Common.CostumeSolid> {}
	[SSE.ToServer] public class UploadStashSolidReq : UploadSolidReq<MT.Common.StashSolid> {}

	/// <summary>
	/// Base for the report messages. Every subclass sends a PostReportId and a UTC timestamp along
	/// with its own data. SyncReq and SyncReqV2 reply with a LastPostReportId of the same long
	/// type.
	/// </summary>
	public class PostReportReq : SuccessRequestBase {
		public long PostReportId;
		public System.DateTime TimestampUtc;
	}
	/// <summary>
	/// Sends the stage kind, number, partner, used items and heart state, and replies with
	/// TotalItems.
	/// </summary>
	[SSE.ToServer] public class StageStartedReq : PostReportReq {
		public StageKind Kind;
		public int StageNumber;
		public MT.Common.PartnerCharacter Partner;
		public List<MT.Common.ServerItem> UsedItems;
		public int HeartCount;
		public bool IsInfiniteHeart;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Keeps StageStartedReq's fields and adds AppliedItems next to UsedItems.
	/// </summary>
	[SSE.ToServer] public class StageStartedReqV2 : PostReportReq {
		public StageKind Kind;
		public int StageNumber;
		public MT.Common.PartnerCharacter Partner;
		public List<MT.Common.ServerItem> UsedItems;
		public List<MT.Common.ServerItem> AppliedItems;
		public int HeartCount;
		public bool IsInfiniteHeart;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Has the same field list as StageStartedReqV2, but it is registered under its own first
	/// value, so it remains a distinct message.
	/// </summary>
	[SSE.ToServer] public class StageStartedReqV3 : PostReportReq {
		public StageKind Kind;
		public int StageNumber;
		public MT.Common.PartnerCharacter Partner;
		public List<MT.Common.ServerItem> UsedItems;
		public List<MT.Common.ServerItem> AppliedItems;
		public int HeartCount;
		public bool IsInfiniteHeart;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends only a list of used items and replies with TotalItems.
	/// </summary>
	[SSE.ToServer] public class ItemUsedReq : PostReportReq {
		public List<MT.Common.ServerItem> UsedItems;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Stage outcome report. It sends both IsCleared and IsGiveUp, with turn counts, coin reward
	/// and heart state, and the reply returns coin and star totals.
	/// </summary>
	[SSE.ToServer] public class StagePlayResultReq : PostReportReq {
		public StageKind Kind;
		public int StageNumber;
		public MT.Common.PartnerCharacter Partner;
		public bool IsCleared;
		public bool IsGiveUp;
		public int TurnUsed;
		public int TurnLeft;
		public int RewardCoin;
		public int HeartCount;
		public bool IsInfiniteHeart;

		[Reply] public int TotalCoinCount;
		[Reply] public int TotalStarCount;
	}

	/// <summary>
	/// Extends StagePlayResultReq's fields with IsHardStage, a float ObjectiveProgress and
	/// ContinueCount. Its reply also returns TotalEventTicketCount.
	/// </summary>
	[SSE.ToServer] public class StagePlayResultReqV2 : PostReportReq {
		public StageKind Kind;
		public int StageNumber;
		public bool IsHardStage;
		public MT.Common.PartnerCharacter Partner;
		public bool IsCleared;
		public bool IsGiveUp;
		public int TurnUsed;
		public int TurnLeft;
		public int RewardCoin;
		public float ObjectiveProgress;
		public int ContinueCount;
		public int HeartCount;
		public bool IsInfiniteHeart;

		[Reply] public int TotalCoinCount;
		[Reply] public int TotalStarCount;
		[Reply] public int TotalEventTicketCount;
	}

	/// <summary>
	/// Sends a used star count and gets back TotalStarCount.
	/// </summary>
	[SSE.ToServer] public class StarUsedReq : PostReportReq {
		public int UsedStarCount;

		[Reply] public int TotalStarCount;
	}

	/// <summary>
	/// The cost is split into coin and event ticket amounts, and the reply returns a total for
	/// each.
	/// </summary>
	[SSE.ToServer] public class CostumeBoughtReq : PostReportReq {
		public string CostumeKey;
		public int CoinCost;
		public int EventTicketCost;

		[Reply] public int TotalCoinCount;
		[Reply] public int TotalEventTicketCount;
	}

	/// <summary>
	/// StoryRewardedReq and EventRewardedReq differ only in EventRewardedReq's extra
	/// RewardBundleId; both reply with TotalItems.
	/// </summary>
	[SSE.ToServer] public class StoryRewardedReq : PostReportReq {
		public string RewardId;
		public List<MT.Common.ServerItem> RewardedItems;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	[SSE.ToServer] public class EventRewardedReq : PostReportReq {
		public string RewardId;
		public string RewardBundleId;
		public List<MT.Common.ServerItem> RewardedItems;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends the group, the phase and level before and after, and IsCleared. The reply carries
	/// nothing beyond the base class.
	/// </summary>
	[SSE.ToServer] public class PhotoStudioPlayedReq : PostReportReq {
		public int Group;
		public int PrevPhase;
		public int PrevLevel;
		public int Phase;
		public int Level;
		public bool IsCleared;
	}

	/// <summary>
	/// Sends an AdKind and replies only with TotalCoinCount.
	/// </summary>
	[SSE.ToServer] public class AdWatchedReq : PostReportReq {
		public MT.Common.AdKind Kind;

		[Reply] public int TotalCoinCount;
	}

	/// <summary>
	/// Free-form report: EventName and Args are plain strings, and unlike most reports here it has
	/// no reply fields.
	/// </summary>
	[SSE.ToServer] public class EventHappened : PostReportReq {
		public string EventName;
		public string Args;
	}

	/// <summary>
	/// The reply's Friend list has the same element type that SyncReq returns.
	/// </summary>
	[SSE.ToServer] public class RegisterFriendsReq : SuccessRequestBase {
		// Request
		public string SnsId;
		public List<string> FriendNpsns;

		// Response
		[Reply] public List<MT.Common.Friend> Friends;
	}
			
	/// <summary>
	/// Empty request whose reply is a Mail list of the same type SyncReq carries.
	/// </summary>
	[SSE.ToServer] public class FetchMailsReq : SuccessRequestBase {
		[Reply] public List<MT.Common.Mail> Mails;
	}

	/// <summary>
	/// Sends a list of long mail ids. GainedItems lists the items granted, and TakenResults maps
	/// long keys to MailTakenResult values.
	/// </summary>
	[SSE.ToServer] public class TakeMailsReq : SuccessRequestBase {
		public List<long> MailIds;

		[Reply] public List<MT.Common.ServerItem> GainedItems;
		[Reply] public Dictionary<long, MailTakenResult> TakenResults;
	}

	/// <summary>
	/// SendHeartAskingMailsReq and SendHeartMailsReq have identical layouts, sending only
	/// ReceiverIds; they differ only by type and first registration value.
	/// </summary>
	[SSE.ToServer] public class SendHeartAskingMailsReq : SuccessRequestBase {
		public List<long> ReceiverIds;
	}

	[SSE.ToServer] public class SendHeartMailsReq : SuccessRequestBase {
		public List<long> ReceiverIds;
	}

	/// <summary>
	/// Sends a ProductId plus a single integer IntArg1 and has no reply fields.
	/// </summary>
	[SSE.ToServer] public class PreparePayReq : SuccessRequestBase {
		public string ProductId;
		public int IntArg1;
	}

	/// <summary>
	/// Sends the item id with ToyBillingInfo and ToyProductInfo. The reply gives a PayReqResult,
	/// the VariedItems list and an InAppPayInfo.
	/// </summary>
	[SSE.ToServer] public class PayReq : SuccessRequestBase {
		public string ItemId;
		public MT.Common.ToyBillingInfo ToyBillingInfo;
		public MT.Common.ToyProductInfo ToyProductInfo;

		[Reply] public PayReqResult Result;
		[Reply] public List<MT.Common.ServerItem> VariedItems;
		[Reply] public MT.Common.InAppPayInfo InAppPayInfo;
	}

	/// <summary>
	/// Has no request fields. Its reply lists RestoredProductIds, along with the same VariedItems
	/// and InAppPayInfo shape that PayReq returns.
	/// </summary>
	[SSE.ToServer] public class RestoredPayReq : SuccessRequestBase {
		[Reply] public RestoredPayResult Result;
		[Reply] public List<string> RestoredProductIds;
		[Reply] public List<MT.Common.ServerItem> VariedItems;
		[Reply] public MT.Common.InAppPayInfo InAppPayInfo;
	}

	/// <summary>
	/// Report-only message with five strings and no reply fields. It derives from
	/// SuccessRequestBase rather than PostReportReq, so it carries no PostReportId.
	/// </summary>
	[SSE.ToServer] public class ReportPayFailReq : SuccessRequestBase {
		public string Reason;
		public string ProductId;
		public string ProductName;
		public string LocalizedPrice;
		public string Market;
	}

	/// <summary>
	/// Sends only a PurchaseKind and replies with the full TotalItems list.
	/// </summary>
	[SSE.ToServer] public class PurchaseReq : SuccessRequestBase {
		public PurchaseKind Kind;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends a costume list with a TotalPrice and replies with TotalItems.
	/// </summary>
	[SSE.ToServer] public class PurchaseCostumeReq : SuccessRequestBase {
		public List<MT.Common.CostumeItem> Costumes;
		public int TotalPrice;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// FirstDailyRewardReq and BasicDailyRewardReq both send LocalTime and reply with a
	/// DailyRewardReqResult, a day number, gained items and a DailyRewardSolid. The basic one also
	/// returns a BasicDailyRewardTable.
	/// </summary>
	[SSE.ToServer] public class FirstDailyRewardReq : SuccessRequestBase {
		public System.DateTime LocalTime;

		[Reply] public DailyRewardReqResult Result;
		[Reply] public int DayNumber;
		[Reply] public List<MT.Common.ServerItem> GainedItems;
		[Reply] public MT.Common.DailyRewardSolid Solid;
	}

	[SSE.ToServer] public class BasicDailyRewardReq : SuccessRequestBase {
		public System.DateTime LocalTime;

		[Reply] public DailyRewardReqResult Result;
		[Reply] public MT.Common.BasicDailyRewardTable Table;
		[Reply] public int DayNumber;
		[Reply] public List<MT.Common.ServerItem> GainedItems;
		[Reply] public MT.Common.DailyRewardSolid Solid;
	}

	/// <summary>
	/// Carries nothing beyond the base class in either direction.
	/// </summary>
	[SSE.ToServer] public class CheckOfferwallReq : SuccessRequestBase {}

	/// <summary>
	/// Sends a raw command line; the reply gives an integer Code and text Output.
	/// </summary>
	[SSE.ToServer] public class ConsoleCommandReq : SuccessRequestBase {
		public string CommandLine;

		[Reply] public int Code;
		[Reply] public string Output;
	}

	/// <summary>
	/// DevAddItemReq and DevSetItemReq share one layout, a single ServerItem in and TotalItems
	/// back.
	/// </summary>
	[SSE.ToServer] public class DevAddItemReq : SuccessRequestBase {
		public MT.Common.ServerItem Item;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	[SSE.ToServer] public class DevSetItemReq : SuccessRequestBase {
		public MT.Common.ServerItem Item;

		[Reply] public List<MT.Common.ServerItem> TotalItems;
	}

	/// <summary>
	/// Sends only a StageNumber and has no reply fields.
	/// </summary>
	[SSE.ToServer] public class DevSetStageReq : SuccessRequestBase {
		public int StageNumber;
	}

	[SSE.ToServer] public class DevResetPlayRecordReq : SuccessRequestBase {}

	/// <summary>
	/// Sends IsFirstDailyReward, a Time and a BasicDailyRewardTable, the same table type that
	/// BasicDailyRewardReq returns. It has no reply fields.
	/// </summary>
	[SSE.ToServer] public class DevSetAttendanceTimeReq : SuccessRequestBase {
		public bool IsFirstDailyReward;
		public System.DateTime Time;
		public MT.Common.BasicDailyRewardTable Table;
	}

	/// <summary>
	/// The only message derived from MessageBase and registered with MessageDirection.Both. It
	/// carries a single Text field with no [Reply] fields.
	/// </summary>
	[SSE.BiDir] public class Echo : MessageBase {
		public string Text;
	}
}
