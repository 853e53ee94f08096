/*
 * Keeps the player's client-side inventory updated at once and reports each change to the server
 * as a numbered request that is saved until the server accepts it. Each public report method
 * changes `inventory.Client`, builds a protocol request and passes it to
 * `InitiatePostReportedReq`. That method gives the request the next `PostReportId`, stores it in
 * `SyncStorage.Requests`, saves, and sends it when the server is open. On a successful reply the
 * request is removed from storage, `dynDispatcher` calls the `FinishReq` overload for its type to
 * write the server's totals into `inventory.Server`, and `FinishSync` copies server to client once
 * nothing is pending. At login sync, `CheckServer`, `PreSync` and `SendUnsyncedRequests` discard,
 * renumber and resend what is left, in that order; the pay and purchase handlers talk to the
 * server directly instead.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using MT.Protocol;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// StorageModule<SyncStorage> 과 ServerModule 을 이용하여 기능을 수행한다.
	/// </summary>
	public class SyncReportModule : Module
	{
		//--------------------------------------------------------------------------------
		/// <summary>
		/// 서버 연결 해제 시, 연결 재시도 간격 (초)
		/// </summary>
		public const float RETRY_CONNECTION_PERIOD = 300f;

		/// <summary>
		/// 연결 해제 됐을 때, 자동 연결 기능을 활성화 한다.
		/// </summary>
		public bool ReconnectPeriodically = true;

		




		//--------------------------------------------------------------------------------
		/// <summary>
		/// 구입 계층구조 정보 
		/// </summary>
		public List<PayItemRow> PayItems = new List<PayItemRow>();

		/// <summary>
		/// 이벤트 정보 
		/// </summary>
		public List<EventInfoRow> Events = new List<EventInfoRow>();

		/// <summary>
		/// 특가 정보 
		/// </summary>
		public List<SpecialOfferRow> SpecialOffers = new List<SpecialOfferRow>();

		/// <summary>
		/// NOTE: in-app payment 국가 정보
		/// </summary>
		public InAppPayInfo InAppPayInfo = new InAppPayInfo();

		//--------------------------------------------------------------------------------
		/// <summary>
		/// 서버 변경 알림 메시지 객체이다.
		/// </summary>
		public class ServerSwapped : MessageBase { }

		/// <summary>
		/// 서버의 상품 정보가 업데이트됨을 알리는 메시지 객체이다.
		/// </summary>
		public class ShopItemListUpdated : MessageBase
		{

			/// <summary>
			/// 상품 클라이언트 정보 
			/// </summary>
			public List<PayItemRow> PayItems;

			/// <summary>
			/// 이벤트 클라이언트 정보 
			/// </summary>
			public List<EventInfoRow> Events;

			/// <summary>
			/// 특가 클라이언트 정보 
			/// </summary>
			public List<SpecialOfferRow> SpecialOffers;

			/// <summary>
			/// 결제 정보 
			/// </summary>
			public InAppPayInfo InAppPayInfo;
		}

		/// <summary>
		/// 결제 준비 요청 데이터 객체이다.
		/// </summary>
		public class PreparePayReq : SuccessRequestBase
		{
			/// <summary>
			/// Both values are copied unchanged into the protocol `PreparePayReq` by its handler.
			/// </summary>
			public string ProductId = null;
			public int IntArg1 = 0;
		}

		/// <summary>
		/// 결제 요청 데이터 객체이다.
		/// </summary>
		public class PayReq : SuccessRequestBase
		{
			/// <summary>
			/// `ItemId` and the two toy info objects are forwarded as is to the protocol `PayReq`.
			/// </summary>
			public string ItemId;

			public ToyBillingInfo ToyBillingInfo;

			public ToyProductInfo ToyProductInfo;

			/// <summary>
			/// The handler sets `Result` from the server reply before checking success, so the
			/// caller can read it on a failed payment too.
			/// </summary>
			[Reply]
			public PayReqResult Result;
		}

		/// <summary>
		/// 복원 결제 요청 데이터 객체이다.
		/// </summary>
		public class RestoredPayReq : SuccessRequestBase
		{
			/// <summary>
			/// `Result` is set on every reply; `RestoredProductIds` is set only after a successful
			/// one.
			/// </summary>
			[Reply]
			public RestoredPayResult Result;
			[Reply]
			public List<string> RestoredProductIds;
		}

		/// <summary>
		/// PurchaseReq 데이터 객체이다.
		/// </summary>
		public class PurchaseReq : SuccessRequestBase
		{
			/// <summary>
			/// Forwarded to the server; on success the server's full item totals replace
			/// `inventory.Server`.
			/// </summary>
			public PurchaseKind Kind;
		};

		/// <summary>
		/// 코스튬 구입 요청 데이터 객체
		/// </summary>
		public class PurchaseCostumeReq : SuccessRequestBase
		{
			/// <summary>
			/// `TotalPrice` is also what gets added to the `UseCoin` record after success, not a
			/// measured coin difference.
			/// </summary>
			public List<CostumeItem> Costumes;
			public int TotalPrice;
		}




		//--------------------------------------------------------------------------------
		[Injection] StorageModule<SyncStorage> storageModule = null;
		[Injection] ServerModule serverModule = null;
		/// <summary>
		/// `Client` is the view the game reads and changes ahead of the server; `Server` holds the
		/// totals the server last reported.
		/// </summary>
		[Injection] InventoryModule inventory = null;
		[Injection] ToyModule toyModule = null;
		/// <summary>
		/// Routes a finished request to the `FinishReq` overload that matches its runtime type;
		/// built in `OnRegistered` because a field initializer cannot pass `this`.
		/// </summary>
		DynDispatcher dynDispatcher = null;
		/// <summary>
		/// Highest id handed out so far. Example: sync reply says 10 and stored ids are 9, 11, 12;
		/// `PreSync` drops 9 and leaves this at 12, so the next stashed request gets 13.
		/// </summary>
		long lastPostReportId = 0L;
		/// <summary>
		/// Snapshot of pending requests, so `SendUnsyncedRequests` can loop while `UnstashRequest`
		/// removes entries from `SyncStorage.Requests`.
		/// </summary>
		List<PostReportReq> buffer = new List<PostReportReq>();

		public override void OnRegistered()
		{
			dynDispatcher = new DynDispatcher(this);
		}

		public override void OnUnregistering()
		{ 

		}

		//--------------------------------------------------------------------------------
		// 外部 인터페이스
		//--------------------------------------------------------------------------------
		public void StartStage(StageData stageData, List<ServerItem> usedBoosterItems, 
								List<ServerItem> appliedBoosterItems, Heart.State heartState)
		{
			// The client is debited before anything is reported; unlike `UseItem`, there is no
			// affordability check.
			inventory.Client.Remove(usedBoosterItems);

			var req = new StageStartedReqV3();
			req.Kind = stageData.PlayInfo.Kind;
			req.StageNumber = stageData.PlayInfo.StageNumber;
			req.Partner = stageData.PlayInfo.Partner;
			// New lists are built for the request, so a caller clearing its own lists later leaves
			// the stored request unchanged.
			req.UsedItems = new List<ServerItem>();
			req.UsedItems.AddRange(usedBoosterItems);
			req.AppliedItems = new List<ServerItem>();
			req.AppliedItems.AddRange(appliedBoosterItems);
			req.HeartCount = heartState.Count;
			req.IsInfiniteHeart = heartState.InfiniteStatus;

			InitiatePostReportedReq(req);
		}

		public bool UseItem(List<ServerItem> items)
		{
			// Returns false with nothing changed or reported when the client cannot cover the
			// items.
			if (!inventory.Client.IsAffordable(items)) return false;

			inventory.Client.Remove(items);
			
			var req = new ItemUsedReq();
			req.UsedItems = new List<ServerItem>();
			req.UsedItems.AddRange(items);
			
			InitiatePostReportedReq(req);

			return true;
		}

		public void FinishStage(StageData stageData, bool isCleared, bool isGiveUp, float objectiveProgress, int turnUsed, int turnLeft, int continueCount, int rewardCoin, Heart.State heartState)
		{
			var stageKind = stageData.PlayInfo.Kind;
			var stageNumber = stageData.PlayInfo.StageNumber;
			bool isHardStage = stageData.PlayInfo.IsDifficultStage();

			if (isCleared)
			{
				// Only a cleared Main stage advances progress. Example: clearing hard stage 40
				// sets `StageNumber` to 41, `Star` +1 and `EventTicket` +4 (+2 if not hard). Coins
				// are added for a clear of any kind.
				if (stageKind == StageKind.Main)
				{
					inventory.Client.StageNumber = stageNumber + 1;
					inventory.Client.Star = inventory.Client.Star + 1;
					inventory.Client.EventTicket += (isHardStage ? 4 : 2);
				}

				inventory.Client.Coin += rewardCoin;
			}

			var req = new StagePlayResultReqV2();
			req.Kind = stageKind;
			req.StageNumber = stageNumber;
			req.IsHardStage = isHardStage;
			req.Partner = stageData.PlayInfo.Partner;
			req.IsCleared = isCleared;
			req.IsGiveUp = isGiveUp;
			req.TurnUsed = turnUsed;
			req.TurnLeft = turnLeft;
			req.RewardCoin = rewardCoin;
			req.ObjectiveProgress = objectiveProgress;
			req.ContinueCount = continueCount;
			req.HeartCount = heartState.Count;
			req.IsInfiniteHeart = heartState.InfiniteStatus;

			// When the reply arrives, `FinishReq(StagePlayResultReqV2)` overwrites the server-side
			// stage, coin, star and ticket values.
			InitiatePostReportedReq(req);
		}

		public void GainStoryReward(string rewardId, List<ServerItem> items)
		{
			inventory.Client.Add(items);

			var req = new StoryRewardedReq();
			req.RewardId = rewardId;
			req.RewardedItems = items;

			InitiatePostReportedReq(req);
		}

		public void GainEventReward(string rewardId, EventRewardDB.Item rewardItem)
		{
			inventory.Client.Add(rewardItem.ServerItems);

			var req = new EventRewardedReq();
			req.RewardId = rewardId;
			req.RewardBundleId = rewardItem.Id;
			req.RewardedItems = rewardItem.ServerItems;

			InitiatePostReportedReq(req);
		}
		
		/// <summary>
		/// 별 소비 시도
		/// </summary>
		/// <param name="amount">소비할 별 갯수을 입력한다.</param>
		/// <returns>성공하면 True를, 실패하면 False를 리턴한다.</returns>
		public bool UseStar(int amount)
		{
			// A zero amount returns false without changing or reporting anything.
			if (amount == 0) { return false; }

			// `SyncResources.Star` reads `inventory.Client.Star`, so unconfirmed local changes
			// count. Example: 5 stars, amount 3 leaves 2; amount 6 gives -1 and returns false.
			int result = SyncResources.Star - amount;
			if (result < 0) { return false; }

			inventory.Client.Star = result;

			var req = new StarUsedReq();
			req.UsedStarCount = amount;
			
			InitiatePostReportedReq(req);
			
			return true;
		}


		/// <summary>
		/// 코스튬을 구입 시도한다.
		/// </summary>
		/// <param name="costumeKey">구입 코스튬 키 값</param>
		/// <param name="price">구매에 필요한 재료 정보</param>
		/// <returns>구입 성공 시 True, 실패 시 False를 리턴한다.</returns>
		public bool BuyCostume(string costumeKey, CostumeSalePrice price)
		{
			// Every check runs before any write, so a false return leaves the inventory untouched.
			if (costumeKey.IsNullOrEmpty()) { return false; }
			if (price.Gold < 0) { return false; }
			if (price.EventTicket < 0) { return false; }

			// Example: 100 coins and `Gold` 30 leave 70; with `Gold` 120 the result is -20 and the
			// purchase is refused.
			int coinResult = SyncResources.Coin - price.Gold;
			if (coinResult < 0) { return false; }

			int eventTicketResult = SyncResources.EventTicket - price.EventTicket;
			if (eventTicketResult < 0) { return false; }

			inventory.Client.Coin = coinResult;
			inventory.Client.EventTicket = eventTicketResult;
			// Coin use is recorded locally at purchase time, not when the server confirms.
			UserRecord.Increase(UserRecordType.UseCoin, price.Gold);
			
			var req = new CostumeBoughtReq();
			req.CostumeKey = costumeKey;
			req.CoinCost = price.Gold;
			req.EventTicketCost = price.EventTicket;
			
			InitiatePostReportedReq(req);
			
			return true;
		}
		public void ReportAdWatching(AdKind kind)
		{
			// A kind with no reward gives null; it is logged and nothing is reported.
			var serverItem = AdKindUtil.ToReward(kind);
			if (serverItem == null)
			{
				Debug.LogError("SyncReportModule.ReportAdWatching(): " + kind);
				return;
			}

			inventory.Client.Add(serverItem);
			var req = new AdWatchedReq();
			req.Kind = kind;

			InitiatePostReportedReq(req);
		}

		public void ReportPayFail(string reason, string productId, string productName, string localizedPrice, string market)
		{
			// Sent directly instead of through `InitiatePostReportedReq`, so it is neither stored
			// nor resent at the next sync.
			new ReportPayFailReq()
			{
				Reason = reason,
				ProductId = productId,
				ProductName = productName,
				LocalizedPrice = localizedPrice,
				Market = market,
			}.Request(null, null);
		}

		public void ReportReviewAskEvent(ABTestType type, string kind, ReviewAskResult result)
		{
			// `KeyValueLine` is turned into one string for `EventHappened`, whose `FinishReq` is
			// empty, so the reply only clears the stored request.
			var args = new KeyValueLine();
			args.Add("ABTestType", type.ToString());
			args.Add("Kind", kind);
			args.Add("Result", result.ToString());
			
			ReportEvent("ReviewAsk", args);
		}

		public void ReportButterflyCatched(string eventId, int count)
		{
			var args = new KeyValueLine();
			args.Add("EventId", eventId);
			args.Add("Count", count.ToString());

			ReportEvent("ButterflyCatched", args);
		}

		public void ReportPhotoStudioPlayed(int group, int prevPhase, int phase, int prevLevel, int level, bool isCleared)
		{
			var req = new PhotoStudioPlayedReq();
			req.Group = group;
			req.PrevPhase = prevPhase;
			req.Phase = phase;
			req.PrevLevel = prevLevel;
			req.Level = level;
			req.IsCleared = isCleared;

			InitiatePostReportedReq(req);
		}

		//--------------------------------------------------------------------------------
		// 内部 인터페이스
		//--------------------------------------------------------------------------------
		#region Sync

		[RequestHandler]
		IEnumerator Handler(ServerModule.LoginTaskSyncReq req)
		{
			// Runs first so data from another server is wiped before `PreSync` compares ids
			// against the new server's reply.
			CheckServer();

			var syncReq = new SyncReqV2();
			yield return WaitFor.Reply(syncReq);
			if (!syncReq.Success) { yield return Exit.ReplyResult(req, false); }

			// Must come before `SendUnsyncedRequests` so requests the server already acknowledged
			// are dropped, not sent again.
			PreSync(syncReq);

			var chore = ChoreReturn.Call<bool>(SendUnsyncedRequests());
			yield return chore;
			if (!chore.Value) { yield return Exit.ReplyResult(req, false); }

			// Copies server totals to the client only if every stored request was accepted.
			FinishSync();

			req.ReplyResult(true);
            
			yield break;
		}
		#endregion Sync

		[Handler]
		void Handler(Execution.Paused msg)
		{
			// In the editor pause events are ignored; elsewhere a resume (`Pause` false) reopens
			// the server connection.
			if (UnityPlatform.IsEditor) { return; }

			if (msg.Pause) return;

			serverModule.Open();
		}

		[Handler(ChoreScheme.SingleRebootManaged)]
		IEnumerator Handler(ServerModule.Closed msg)
		{
			// No retry when periodic reconnect is off or the close was caused by a low version.
			if (!ReconnectPeriodically) { yield break; }
			if (msg.IsVersionLow) { yield break; }

			// Checks every 300 seconds, skipping checks while not logged in, and reopens once the
			// internet is reachable.
			while (true)
			{
				yield return WaitFor.Seconds(RETRY_CONNECTION_PERIOD);
				if (!toyModule.IsLogined) { continue; }
				if (ApplicationEx.IsInternetReachable) { break; }
			}
				
			serverModule.Open();
			yield break;
		}

		#region PayReq

		[RequestHandler]
		IEnumerator Handler(PreparePayReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.PreparePayReq();
			ptReq.ProductId = req.ProductId;
			ptReq.IntArg1 = req.IntArg1;
			yield return WaitFor.Reply(ptReq);
			req.ReplyResult(ptReq.Success);
		}

		[RequestHandler]
		IEnumerator Handler(PayReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.PayReq();
			ptReq.ItemId = req.ItemId;
			ptReq.ToyBillingInfo = req.ToyBillingInfo;
			ptReq.ToyProductInfo = req.ToyProductInfo;
			yield return WaitFor.Reply(ptReq);

			// Copied before the success check so the caller sees the result of a failed payment
			// too.
			req.Result = ptReq.Result;
			if (!ptReq.Success) { yield return Exit.ReplyResult(req, false); }

			// `VariedItems` are added to the server totals as a change, the server view is copied
			// to the client, and costumes among them go to `ReceiveCostumes`.
			inventory.Server.Add(ptReq.VariedItems);
			inventory.CopyServerToClient();
			inventory.ReceiveCostumes(ptReq.VariedItems);

			// Replaced even if the reply's value is null, unlike the restore handler below.
			InAppPayInfo = ptReq.InAppPayInfo;
			
			req.ReplyResult(true);
		}

		[RequestHandler]
		IEnumerator Handler(RestoredPayReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.RestoredPayReq();
			yield return WaitFor.Reply(ptReq);

			req.Result = ptReq.Result;
			if (!ptReq.Success) { yield return Exit.ReplyResult(req, false); }

			inventory.Server.Add(ptReq.VariedItems);
			inventory.CopyServerToClient();
			inventory.ReceiveCostumes(ptReq.VariedItems);

			// A null value keeps the previously known info.
			if (ptReq.InAppPayInfo != null)
			{
				InAppPayInfo = ptReq.InAppPayInfo;
			}

			req.RestoredProductIds = ptReq.RestoredProductIds;
			req.ReplyResult(true);
		}

		#endregion PayReq

		#region Purchase

		[RequestHandler]
		IEnumerator Handler(PurchaseReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.PurchaseReq();
			ptReq.Kind = req.Kind;

			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success) { yield return Exit.ReplyResult(req, false); }

			// `Set` replaces the totals, so coin use is the difference. Example: 500 coins before
			// and 380 in the reply adds 120 to `UseCoin`.
			int coinBefore = inventory.Server.Coin;
			inventory.Server.Set(ptReq.TotalItems);
			inventory.CopyServerToClient();
			UserRecord.Increase(UserRecordType.UseCoin, coinBefore - inventory.Server.Coin);

			req.ReplyResult(true);
		}

		[RequestHandler]
		IEnumerator Handler(PurchaseCostumeReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.PurchaseCostumeReq();
			ptReq.Costumes = req.Costumes;
			ptReq.TotalPrice = req.TotalPrice;

			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success) { yield return Exit.ReplyResult(req, false); }

			inventory.Server.Set(ptReq.TotalItems);
			inventory.CopyServerToClient();
			// Records the requested `TotalPrice`, not the change in coins.
			UserRecord.Increase(UserRecordType.UseCoin, ptReq.TotalPrice);

			req.ReplyResult(true);
		}
		#endregion Purchase

		#region Others
		/// <summary>
		/// Handles replies to mail and daily reward requests sent elsewhere; on success the gained
		/// items are added the same way as for payments.
		/// </summary>
		[ReplyHandler]
		void Handler(TakeMailsReq req)
		{
			if (!req.Success) { return; }

			inventory.Server.Add(req.GainedItems);
			inventory.CopyServerToClient();
			inventory.ReceiveCostumes(req.GainedItems);
		}

		[ReplyHandler]
		void Handler(FirstDailyRewardReq req)
		{
			if (!req.Success) { return; }

			inventory.Server.Add(req.GainedItems);
			inventory.CopyServerToClient();
			inventory.ReceiveCostumes(req.GainedItems);
		}

		[ReplyHandler]
		void Handler(BasicDailyRewardReq req)
		{
			if (!req.Success) { return; }

			inventory.Server.Add(req.GainedItems);
			inventory.CopyServerToClient();
			inventory.ReceiveCostumes(req.GainedItems);
		}
		#endregion

		/// <summary>
		/// Chosen by `dynDispatcher` in `PostReportedReqChore`; each overload stores reply totals
		/// in `inventory.Server` only, and the client follows in `FinishSync`.
		/// </summary>
		[DynDispatch]
		void FinishReq(MT.Protocol.StageStartedReq req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StageStartedReqV2 req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StageStartedReqV3 req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.ItemUsedReq req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StagePlayResultReq req)
		{
			// As in `FinishStage`, the stage advances only for a cleared Main stage.
			if (req.IsCleared && req.Kind == StageKind.Main)
			{
				inventory.Server.StageNumber = req.StageNumber + 1;
			}

			inventory.Server.Coin = req.TotalCoinCount;
			inventory.Server.Star = req.TotalStarCount;
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StagePlayResultReqV2 req)
		{
			if (req.IsCleared && req.Kind == StageKind.Main)
			{
				inventory.Server.StageNumber = req.StageNumber + 1;
			}

			inventory.Server.Coin = req.TotalCoinCount;
			inventory.Server.Star = req.TotalStarCount;
			// Unlike the older result type, this one also takes the event ticket total.
			inventory.Server.EventTicket = req.TotalEventTicketCount;
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StoryRewardedReq req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.EventRewardedReq req)
		{
			inventory.Server.Set(req.TotalItems);
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.StarUsedReq req)
		{
			inventory.Server.Star = req.TotalStarCount;
		}

		[DynDispatch]
		void FinishReq(MT.Protocol.CostumeBoughtReq req)
		{
			inventory.Server.Coin = req.TotalCoinCount;
			inventory.Server.EventTicket = req.TotalEventTicketCount;
		}

		/// <summary>
		/// An overload must exist, even if empty, or `IsHandlerExist` fails and the request is
		/// never sent or removed.
		/// </summary>
		[DynDispatch]
		void FinishReq(MT.Protocol.PhotoStudioPlayedReq req)
		{

		}

		[DynDispatch]
		void FinishReq(AdWatchedReq req)
		{
			// Only the coin total is taken from this reply.
			inventory.Server.Coin = req.TotalCoinCount;

		}

		[DynDispatch]
		void FinishReq(EventHappened req) { }
		
		//--------------------------------------------------------------------------------
		//--------------------------------------------------------------------------------
		void CheckServer()
		{
			// An empty stored name, as before any sync, never counts as a change.
			if (!SyncStorage.ServerName.IsNullOrEmpty() && SyncStorage.ServerName != this.serverModule.ServerName)
			{
				Debug.LogWarningFormat("Server changed({0} -> {1}). Unsynced content discarded.",
					SyncStorage.ServerName, this.serverModule.ServerName);

				// set default in-memory
				StorageModule.MakeDefault<SyncStorage>();
				// All five storages are reset in memory and deleted, so unsent requests from the
				// old server are discarded; `ServerSwapped` then tells subscribers.
				StorageModule.MakeDefault<BasicStorage>();
				StorageModule.MakeDefault<CostumeStorage>();
				StorageModule.MakeDefault<StoryStorage>();
				StorageModule.MakeDefault<StashStorage>();

				// delete stored data for server changing
				StorageModule.Delete<SyncStorage>();
				StorageModule.Delete<BasicStorage>();
				StorageModule.Delete<CostumeStorage>();
				StorageModule.Delete<StoryStorage>();
				StorageModule.Delete<StashStorage>();

				new ServerSwapped().Dispatch(null);
			}
		}

		void PreSync(SyncReqV2 syncReq)
		{
			// Starts from the last id the server acknowledged and is raised past any newer stored
			// request.
			this.lastPostReportId = syncReq.LastPostReportId;
			for (int i = 0; i < SyncStorage.Requests.Count; ++i)
			{
				var req = SyncStorage.Requests[i];

				// remove old requests.
				if (req == null || req.PostReportId <= syncReq.LastPostReportId)
				{
					// `i--` keeps the element that slides into slot `i` from being skipped;
					// storage is saved after each removal.
					SyncStorage.Requests.RemoveAt(i--);
					this.storageModule.Save();
					// A null entry has no id to compare, so it is only removed.
					if (req == null) { continue; }
				}

				this.lastPostReportId = Math.Max(this.lastPostReportId, req.PostReportId);
			}

			// Recorded so the next `CheckServer` can tell whether the server changed.
			SyncStorage.ServerName = this.serverModule.ServerName;

			ApplyShopItems(syncReq);
			ApplyCostumeKeys(syncReq);

			inventory.Server.StageNumber = syncReq.MainStageNumber;
			// `Set` replaces the server-side totals with the reply's totals.
			inventory.Server.Set(syncReq.TotalItems);
		}

		IEnumerator<ChoreReturn<bool>> SendUnsyncedRequests()
		{
			buffer.Clear();
			// Copy of the list taken first because each successful send removes its entry from
			// `SyncStorage.Requests`.
			buffer.AddRange(SyncStorage.Requests);

			foreach (var req in buffer)
			{
				var chore = ChoreReturn.Call<bool>(PostReportedReqChore(req));
				// Requests go one at a time in stored order, each waiting for its reply; a failure
				// yields false.
				yield return chore;

				if (!chore.Value) { yield return false; }
			}

			yield return true;
		}

		IEnumerator<ChoreReturn<bool>> PostReportedReqChore(PostReportReq req)
		{
			// A type with no `FinishReq` overload is logged and yields false.
			if (!dynDispatcher.IsHandlerExist("FinishReq", req))
			{
				Debug.LogError("SyncReportModule.PostReportedReqChore(): Unknown Request Type: " + req.GetType().Name);
				yield return false;
			}

			yield return WaitFor.Reply(req);

			if (req.Success)
			{
				// On success the request is removed by id, its totals are applied and the client
				// may be refreshed. On failure it stays stored for the next login sync.
				UnstashRequest(req);

				dynDispatcher.Dispatch("FinishReq", req);
				FinishSync();
			}

			yield return req.Success;
		}

		void ApplyShopItems(SyncReqV2 syncReq)
		{
			// NOTE: memoization
			PayItems = syncReq.PayItems;
			// Keeps the reply's list objects, which the update message below passes to
			// subscribers.
			Events = syncReq.EventInfos;
			SpecialOffers = syncReq.SpecialOffers;
			InAppPayInfo = syncReq.InAppPayInfo;
			
			// NOTE: ShopItemListUpdated 메시지를 구독중인 모든 객체에게 전달
			var msg = new ShopItemListUpdated();
			msg.PayItems = PayItems;
			msg.Events = Events;
			msg.SpecialOffers = SpecialOffers;
			msg.InAppPayInfo = syncReq.InAppPayInfo;
			msg.Dispatch();
		}

		void ApplyCostumeKeys(SyncReqV2 syncReq)
		{
		}

		void StashRequst(PostReportReq r)
		{
			// The counter is increased first and then assigned, giving ids that rise by one each
			// time. The request is saved with `SaveNow`, while removals use `Save`.
			r.PostReportId = (this.lastPostReportId += 1);
			r.TimestampUtc = DateTime.UtcNow;
			SyncStorage.Requests.Add(r);
			this.storageModule.SaveNow();
		}

		void UnstashRequest(PostReportReq targetReq)
		{
			for (int i = 0; i < SyncStorage.Requests.Count; ++i)
			{
				var req = SyncStorage.Requests[i];
				// Matched by `PostReportId`, not by reference; only the first match is removed.
				if (req.PostReportId == targetReq.PostReportId)
				{
					SyncStorage.Requests.RemoveAt(i);
					this.storageModule.Save();
					return;
				}
			}
		}

		void FinishSync()
		{
			// finish incomplete syncs
			if (SyncStorage.Requests.Count == 0)
			{
				// Runs only when nothing is pending, so local changes the server has not yet
				// confirmed are not replaced by older server totals.
				inventory.CopyServerToClient();
				StorageModule.Save<SyncStorage>();
			}
		}

		void InitiatePostReportedReq(PostReportReq req)
		{
			// Stored even when the server is closed; such requests are sent by the next login
			// sync.
			StashRequst(req);

			// initiate non-coupled request
			if (serverModule.IsOpened)
			{
				// Started without waiting; the caller returns before the reply.
				Chore.Execute<bool>(PostReportedReqChore(req));
			}
		}

		void ReportEvent(string eventName, KeyValueLine args)
		{
			var req = new EventHappened { EventName = eventName, Args = args.ToString() };
			InitiatePostReportedReq(req);
		}

		void Dump(List<ServerItem> items, string methodName = null)
		{
			// Logs the method name only when one is given, then one line per item.
			if (!methodName.IsNullOrEmpty())
			{
				Debug.Log(methodName);
			}

			foreach (var item in items)
			{
				Debug.Log(item.Dump());
			}
		}
	}
}
