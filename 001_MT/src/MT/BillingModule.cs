/*
 * Runs in-app purchases and restores between the store layer (ToyModule) and the game server
 * (SyncReportModule requests). It keeps the shop item list from server updates, along with
 * per-item client args parsed into a dictionary keyed by product id. On the first server open, and
 * only once items are known and the module is enabled, it asks the store for product info on every
 * shop item and pay item id, blocks input, and starts a two-second timeout. When product info
 * arrives, the timeout is cancelled and, if it has not fired, one initial restore runs. A purchase
 * is prepared with the server, paid through the store on player builds, and then confirmed with
 * the server; each step brackets its waits with input Block/Allow calls.
 */
namespace MT {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Melvezo;
	using Common;
	using UnityEngine;
	using Protocol;
	using Model;

	public class BillingModule : Module {
		#region // Inner Classes

		/// <summary>
		/// PayItem and IntArg1 are inputs. ResultType and ServerResult are filled in by
		/// ProcessBilling and read by the requester once the reply arrives.
		/// </summary>
		public class PurchaseReq : SuccessRequestBase {
			public PayItemRow PayItem;
			public ResultType ResultType;
			public PayReqResult ServerResult;
			public int IntArg1;
		}

		public class RestoreReq : RequestBase {
			public bool ProcessDialog;
		}

		public class PayItemArgs {
			public int ShopItemFirst = 0;
			public int ShopItem = 0;
			public int ShopImage = 0;
			public string ShopTag = string.Empty;
			public string Title = string.Empty;
			public bool SpecialBg = false;
			public int Discount = 0;
			public string DescTextKey = string.Empty;

			public string ViewClone = string.Empty;
			/// <summary>
			/// Only shopItemFirst passes an explicit default of 0. Any other missing key takes
			/// whatever the KeyValueLine getter returns by default.
			/// </summary>
			public PayItemArgs(string args) {
				KeyValueLine keyValues = new KeyValueLine(args);
				this.ShopItemFirst = keyValues.GetInt("shopItemFirst", 0);
				this.ShopItem = keyValues.GetInt("shopItem");
				this.ShopImage = keyValues.GetInt("shopImage");
				this.ShopTag = keyValues.GetString("shopTag");
				this.Title = keyValues.GetString("title");
				this.SpecialBg = keyValues.GetBool("specialBg");
				this.Discount = keyValues.GetInt("discount");
				this.DescTextKey = keyValues.GetString("descTextKey");
				this.ViewClone = keyValues.GetString("viewClone");
			}
		}

		#endregion // Inner Classes

		#region // Constants

		public enum ResultType {
			Success,
			ItemIdInvalid,
			NotConnectedToServers,
			RestoreItemExists,
			StoreProcessFailed,
			GameServerCheckFailed,
		}

		#endregion // Constants

		#region // Fields

		[Injection]
		SyncReportModule syncModule;

		[Injection]
		ToyModule toyModule;

		[Injection]
		ServerModule serverModule;

		public List<PayItemRow> PayItems;

		public List<ToyProductInfo> ToyProductInfos = new List<ToyProductInfo>();
		public Dictionary<string, PayItemArgs> PayItemArgsDic = new Dictionary<string, PayItemArgs>();

		/// <summary>
		/// Set once by the first qualifying server-open message, so later reconnects do not
		/// re-request products.
		/// </summary>
		bool isInitialServerOpened;
		bool isInitialRestoreRequested;

		/// <summary>
		/// Written only by CheckTimeOut: false while the countdown runs and true once it has
		/// expired.
		/// </summary>
		bool isTimeOut;
		[Managed]
		Chore timeOutChore;

		[Managed]
		Chore billingRestoreChore;

		/// <summary>
		/// Reused buffer returned by FindPayItemsByType. Every call clears and refills it, so the
		/// caller receives the same list instance each time.
		/// </summary>
		List<PayItemRow> tempPayItems = new List<PayItemRow>();

		#endregion // Fields

		#region // Meta handling

		public override void OnRegistered() {
		}

		public override void OnUnregistering() {
		}
		
		[RequestHandler(ChoreScheme.Single)]
		IEnumerator Hander(PurchaseReq req) {
			// An empty or null product id is rejected before any server or store call.
			if (req.PayItem.ProductId.IsNullOrEmpty()) {
				req.ResultType = ResultType.ItemIdInvalid;
				req.ReplyResult(false);
				yield break;
			}

			yield return this.ProcessBilling(req);

			// The reply reports success only for ResultType.Success. Any other outcome leaves its
			// reason in req.ResultType.
			req.ReplyResult(req.ResultType == ResultType.Success);
		}
		
		[RequestHandler(ChoreScheme.Single)]
		IEnumerator Handler(RestoreReq req) {
			this.billingRestoreChore = Chore.Create(this.BillingRestore, req.ProcessDialog);
			yield return this.billingRestoreChore;

			req.Reply();
		}

		[Handler]
		void Handler(SyncReportModule.ShopItemListUpdated msg) {
			if (this.PayItems != null) {
				PayItems.Clear();
				PayItems = null;
			}

			this.PayItems = msg.PayItems.Clone<PayItemRow>();

			this.PayItemArgsDic.Clear();
			foreach (PayItemRow payItem in this.PayItems) {
				PayItemArgs args = new PayItemArgs(payItem.ArgsForClient);
				// Product ids must be unique within one update, because Dictionary.Add throws on a
				// repeated key.
				this.PayItemArgsDic.Add(payItem.ProductId, args);
			}
		}

		[Handler]
		void Handler(ServerModule.Opened msg) {
			// Skips the setup unless the store is logged in, the server is open, shop items have
			// already arrived, and this is the first open.
			if (!this.IsEnabled() ||
				this.PayItems == null ||
				this.isInitialServerOpened) {
				return;
			}
			this.isInitialServerOpened = true;
			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			// Shop item ids come first, then table ids not already listed; for example, shop [a,
			// b] and table [b, c] give [a, b, c].
			List<string> productIdList = new List<string>();
			foreach(var payItem in PayItems) {
				productIdList.Add(payItem.ProductId);
			}

			foreach (var payItemId in GameDB.PayItemIdTable.Rows) {
				if (!productIdList.Contains(payItemId.ProductId)) {
					productIdList.Add(payItemId.ProductId);
				}
			}

			this.toyModule.BillingRequestProducts(productIdList);
			Action onTimeout = delegate () {
				InputBlockModule.Allow();
			};

			// If product info has not arrived within 2 seconds, the input block from above is
			// released and isTimeOut stops the initial restore.
			this.timeOutChore = Chore.Execute(this.CheckTimeOut, 2f, onTimeout);
		}

		[Handler]
		IEnumerator Handler(ToyModule.ToyProductInfoUpdated msg) {
			if (msg.ToyProducts != null) {
				foreach (ToyModule.ProductInfo product in msg.ToyProducts) {
					// New entries are appended without clearing, so repeated updates add to the
					// list and FindProductById returns the earliest matching entry.
					this.ToyProductInfos.Add(ToToyProductInfo(product));
				}
			}

			Smart.Cleanup(ref this.timeOutChore);
			// The flag is set even when the timeout already fired, so a late product update never
			// triggers the initial restore.
			if (!this.isInitialRestoreRequested) {
				this.isInitialRestoreRequested = true;

				if (!this.isTimeOut) {
					yield return this.BillingRestore();
				}
			}
		}

		#endregion //Meta handling
		
		#region // Client calls
		
		public static BillingModule GetModule() {
			return GameSystem.FindModule<BillingModule>();
		}

		public bool IsEnabled() {
			if (!this.toyModule.IsLogined) {
				Debug.LogFormat("Toy로그인 되어있지 않습니다.");
				return false;
			}
			
			if (!this.serverModule.IsOpened) {
				Debug.LogFormat("서버에 연결되어있지 않습니다.");
				return false;
			}
			
			return true;
		}

		public PayItemRow FindPayItemById(string id) {
			if (this.PayItems == null) {
				return null;
			}

			foreach (PayItemRow item in this.PayItems) {
				if (item.ProductId == id) {
					return item;
				}
			}
			return null;
		}

		public PayItemArgs FindPayItemArgsById(string id) {
			if (this.PayItemArgsDic == null) {
				return null;
			}

			if (this.PayItemArgsDic.ContainsKey(id)) {
				return this.PayItemArgsDic[id];
			}
			return null;
		}

		/// <summary>
		/// Matches by substring, so type "coin" selects every product id that contains "coin".
		/// </summary>
		public List<PayItemRow> FindPayItemsByType(string type) {
			this.tempPayItems.Clear();
			foreach (PayItemRow item in this.PayItems) {
				if (item.ProductId.Contains(type)) {
					this.tempPayItems.Add(item);
				}
			}
			return this.tempPayItems;
		}

		public ToyProductInfo FindProductById(string productId) {
			foreach (ToyProductInfo productInfo in this.ToyProductInfos) {
				if (productInfo.ProductId == productId) {
					return productInfo;
				}
			}
			return null;
		}
		
		/// <summary>
		/// On non-player builds the store step is skipped, and the server PayReq is sent with null
		/// billing and product info.
		/// </summary>
		IEnumerator ProcessBilling(PurchaseReq req) {
			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
			var prepareReq = new SyncReportModule.PreparePayReq();
			prepareReq.ProductId = req.PayItem.ProductId;
			prepareReq.IntArg1 = req.IntArg1;
			yield return WaitFor.Reply(prepareReq);

			if (!prepareReq.Success) {
				req.ResultType = ResultType.NotConnectedToServers;
				yield break;
			}

			ToyBillingInfo billingInfo = null;
			ToyProductInfo productInfo = null;
			// 디버깅 모드에서는 토이 결제를 생략한다.
			if (UnityPlatform.IsPlayer) {
				if (!this.IsEnabled()) {
					req.ResultType = ResultType.NotConnectedToServers;
					yield break;
				}

				this.toyModule.BillingPayment(this.serverModule.UserId.ToString(), req.PayItem.ProductId);
				var chore = WaitFor.Message<ToyModule.BillingResult>();
				yield return chore;
				// Null information means the store did not complete the payment. A restorable
				// existing item returns early. A user cancel is not reported as a failure, and
				// other errors are reported only when product info is known.
				if (chore.Message.Information == null) {
					InputBlockModule.Allow();
					if (chore.Message.ErrorCode == WELVIVIK.NPErrorCode.NPBillingRestoreItemExist) {
						req.ResultType = ResultType.RestoreItemExists;
						yield break;
					}
					
					if (chore.Message.ErrorCode != WELVIVIK.NPErrorCode.NPBillingCancel) {
						ToyProductInfo product = this.FindProductById(req.PayItem.ProductId);
						if (product != null) {
							string storeName = UnityPlatform.IsForAndroid ? "PlayStore" : "AppStore";
							this.syncModule.ReportPayFail(chore.Message.ErrorCode.ToString(), product.ProductId, product.ProductId, product.LocalizedPrice, storeName);
						}
					}
					req.ResultType = ResultType.StoreProcessFailed;
					yield break;
				}

				billingInfo = ToToyBillingInfo(chore.Message.Information);
				productInfo = this.FindProductById(billingInfo.ProductId);
				if (productInfo == null) {
					yield break;
				}
			}

			var serverReq = new SyncReportModule.PayReq();
			serverReq.ItemId = req.PayItem.Id;
			serverReq.ToyBillingInfo = billingInfo;
			serverReq.ToyProductInfo = productInfo;

			yield return WaitFor.Reply(serverReq);
			InputBlockModule.Allow();
			
			if (serverReq.Success) {
				BasicStorage.LastBillingTime = TimeModule.Now();

				if (UnityPlatform.IsPlayer) {
					MeldeDorModule.TrackingEvent("00_FIRST PURCHASE");
					// Prices arrive in micros, so 1,990,000 micros times 0.000001 gives 1.99 in
					// the product's currency.
					MeldeDorModule.TrackingPurchase(productInfo.ProductId, productInfo.PriceAmountMicros * 0.000001d, productInfo.PriceCurrencyCode);
				}
			}

			req.ResultType = (serverReq.Success ? ResultType.Success : ResultType.GameServerCheckFailed);
			req.ServerResult = serverReq.Result;
		}
		
		/// <summary>
		/// Runs in two phases: first the server's record of restored purchases, then the store's
		/// own restore, with each store result sent to the server. Dialogs about failure or
		/// "nothing to restore" appear only when showProcessDialog is true; a successful restore is
		/// shown in either case.
		/// </summary>
		IEnumerator BillingRestore(bool showProcessDialog = false) {
			if (!this.IsEnabled()) {
				InputBlockModule.Allow();
				yield break;
			}
			
			if (showProcessDialog) {
				yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_processBillingRestore"),
												I18N.GetText("btn_ok"), DialogOptions.AutoClose);
			}

			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			var serverReq = new SyncReportModule.RestoredPayReq();
			var chore = WaitFor.Reply(serverReq);
			yield return chore;
			if (!chore.Req.Success) {
				InputBlockModule.Allow();
				
				if (showProcessDialog) {
					yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreFailed") + "\nCODE : " + chore.Req.Result.ToString(),
						I18N.GetText("btn_ok"), DialogOptions.AutoClose);
				}
				yield break;
			}

			// Each restored id is described by its store description if product info is known;
			// otherwise by its coin total if it is a shop item; otherwise it is left out of the
			// text.
			if (chore.Req.RestoredProductIds != null && 0 < chore.Req.RestoredProductIds.Count) {
				InputBlockModule.Allow();

				string descStr = I18N.GetText("dialog_billingRestoreSuccess");
				foreach (string productId in chore.Req.RestoredProductIds) {
					ToyProductInfo productInfo = this.FindProductById(productId);
					if (productInfo != null) {
						descStr = descStr + "\n" + productInfo.LocalizedDescription;
					}
					else {
						PayItemRow payItem = this.FindPayItemById(productId);
						if (payItem != null) {
							descStr = descStr + "\nCOIN : " + payItem.TotalCoin;
						}
					}
				}
				yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), descStr, I18N.GetText("btn_ok"), DialogOptions.AutoClose);
			}

			// The store restore runs whether or not the server phase restored anything.
			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
			this.toyModule.BillingRestore();
			
			var msgChore = WaitFor.Messages();
			msgChore.Kind<ToyModule.BillingRestoreResult>();
			// Waits 5 seconds when the user asked for the restore and 2 seconds for the automatic
			// one. On expiry the block is lifted silently.
			msgChore.Expire(showProcessDialog ? 5f : 2f);
			yield return msgChore;
			if (msgChore.IsExpired) {
				InputBlockModule.Allow();
				yield break;
			}
			var msg = msgChore.GetMessage<ToyModule.BillingRestoreResult>();
			// A null list is treated as a failure and an empty list as nothing to restore. Entries
			// without known product info are skipped.
			if (msg.Informations != null) {
				if (msg.Informations.Count == 0) {
					InputBlockModule.Allow();
					
					if (showProcessDialog) {
						yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreNotExists"),
													I18N.GetText("btn_ok"), DialogOptions.AutoClose);
					}
				} 
				else {
					foreach (ToyModule.BillingInformation info in msg.Informations) {
						ToyBillingInfo billingInfo = ToToyBillingInfo(info);
						ToyProductInfo productInfo = this.FindProductById(info.ProductId);
						if (productInfo != null) {
							var payReq = new SyncReportModule.PayReq();
							// Here the server item id is the store product id, whereas
							// ProcessBilling sends the shop row's Id.
							payReq.ItemId = info.ProductId;
							payReq.ToyBillingInfo = billingInfo;
							payReq.ToyProductInfo = productInfo;
							yield return WaitFor.Reply(payReq);
							InputBlockModule.Allow();
							
							yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), 
								I18N.GetText("dialog_billingRestoreSuccess") + "\n" + productInfo.LocalizedDescription,
								I18N.GetText("btn_ok"), DialogOptions.AutoClose);
							// Input is blocked again before the next entry is reported; the Allow
							// after the loop releases the last block.
							InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
						}
					}
					InputBlockModule.Allow();
				}
			} 
			else {
				InputBlockModule.Allow();

				if (showProcessDialog) {
					yield return BasicDialog.Wait(I18N.GetText("dialog_billingRestore"), I18N.GetText("dialog_billingRestoreFailed"), 
												  I18N.GetText("btn_ok"), DialogOptions.AutoClose);
				}
			}
		}
		
		static ToyBillingInfo ToToyBillingInfo(ToyModule.BillingInformation info) {
			return new ToyBillingInfo() {
				ProductId = info.ProductId,
				StampToken = info.StampToken,
				ServicePayload = info.ServicePayload
			};
		}

		static ToyProductInfo ToToyProductInfo(ToyModule.ProductInfo info) {
			return new ToyProductInfo() {
				ProductId = info.ProductId,
				PriceAmountMicros = info.PriceAmountMicros,
				LocalizedDescription = info.LocalizedDescription,
				LocalizedPrice = info.LocalizedPrice,
				LocalizedTitle = info.LocalizedTitle,
				PriceCurrencyCode = info.PriceCurrencyCode
			};
		}
		
		/// <summary>
		/// Counts the time down by the frame delta once per update; for example, 2 seconds at 60
		/// frames per second takes about 120 frames. The action runs only if the chore is not
		/// cleaned up before then.
		/// </summary>
		IEnumerator CheckTimeOut(float time, Action action) {
			this.isTimeOut = false;
			while (0f < time) {
				time -= Time.deltaTime;
				yield return WaitFor.Update();
			}
			this.isTimeOut = true;
			action();
		}
		
		#endregion //Client calls
	}
} // namespace MT
