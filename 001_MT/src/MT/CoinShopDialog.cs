/*
 * Builds a coin shop list from slots collected in order: the piggy bank, then one special offer
 * product, then normal products sorted by shop order. Each slot spawns a pooled shop item prefab
 * chosen by its item type, and cleanup despawns them. Clicking an item's OK button stores its
 * product ID and type in Params and confirms the dialog.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using UnityEngine;

namespace MT
{
	/// <summary>
	/// 코인 상점. 상품을 고르면 Params["pid"], Params["type"]을 채우고 확인으로 닫힌다.
	/// </summary>
	public class CoinShopDialog : Dialog
	{
		[Injection]
		private BillingModule billingModule;
		[Injection]
		private SpecialOfferModule specialOfferModule;
		[Injection]
		private PiggyBankModule piggyBankModule;

		private List<ShopItemComponent> components = new List<ShopItemComponent>();

		public override string PrefabName => "UI/CoinShopDialog";

		protected override bool OnSetup(RectTransform parentTr)
		{
			base.OnSetup(parentTr);

			var contentTr = Tr.FindChildByPath<RectTransform>("Scroll View/Viewport/Content");
			foreach (var slot in CollectSlots())
			{
				// Normal items use the base prefab; other types append their name, for example
				// UI/ShopItemPiggyBank.
				var prefabName = slot.ShopItemType == ShopItemType.Normal ? "UI/ShopItem" : "UI/ShopItem" + slot.ShopItemType;
				var go = PrefabPool.Spawn(prefabName, contentTr);
				// A missing prefab just skips that slot.
				if (go == null)
					continue;

				var component = go.GetComponent<ShopItemComponent>();
				component.Setup(slot);
				components.Add(component);
			}

			return true;
		}

		protected override void OnCleanup()
		{
			foreach (var component in components)
			{
				component.CleanUp();
				PrefabPool.Despawn(component.gameObject);
			}
			components.Clear();

			base.OnCleanup();
		}

		[Handler("./OkButton")]
		void Handler_OkButton(InputAssistant.Clicked msg)
		{
			var component = msg.GameObject.GetComponentInParent<ShopItemComponent>();
			// Clicks outside any shop item are ignored.
			if (component == null)
				return;

			SoundModule.PlaySound("ButtonClick");
			Params["pid"] = component.Row.ProductId;
			Params["type"] = component.ShopItemType.ToString();
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./CloseButton")]
		void Handler_CloseButton(InputAssistant.Clicked msg)
		{
			SoundModule.PlaySound("ButtonClick");
			Cancel(DialogCancelType.Cancel);
		}

		// 저금통, 스페셜 오퍼, 일반 상품 순
		private List<ShopItemSlot> CollectSlots()
		{
			var slots = new List<ShopItemSlot>();

			// The piggy bank shows only when a product ID is set and it has not expired.
			if (!piggyBankModule.GetPid().IsNullOrEmpty() && !piggyBankModule.IsExpired())
				AddSlot(slots, piggyBankModule.GetItem(), ShopItemType.PiggyBank);

			if (specialOfferModule.IsSpecialOfferOnSale)
			{
				var offer = specialOfferModule.FindSpecialOfferById(specialOfferModule.GetCurrentSpecialOfferId());
				if (offer != null)
				{
					// Only the first of the three products not yet bought is shown; for example,
					// if product 1 was bought, product 2 appears.
					foreach (var productId in new[] { offer.ProductId1, offer.ProductId2, offer.ProductId3 })
					{
						if (!productId.IsNullOrEmpty() && !SyncResources.InAppPayInfo.BoughtIds.Contains(productId))
						{
							AddSlot(slots, billingModule.FindPayItemById(productId), ShopItemType.SpecialOffer);
							break;
						}
					}
				}
			}

			// 첫 구매 전에는 shopItemFirst, 이후에는 shopItem 순서로 보인다 (0은 숨김)
			var isFirst = SyncResources.InAppPayInfo.BoughtIds.Count == 0;
			var normals = new List<KeyValuePair<int, PayItemRow>>();
			if (billingModule.PayItems != null)
			{
				foreach (var row in billingModule.PayItems)
				{
					var args = billingModule.FindPayItemArgsById(row.ProductId);
					if (args == null)
						continue;

					// Before any purchase, a positive ShopItemFirst overrides ShopItem; for
					// example, ShopItemFirst 0 and ShopItem 3 give order 3.
					var order = isFirst && 0 < args.ShopItemFirst ? args.ShopItemFirst : args.ShopItem;
					if (0 < order)
						normals.Add(new KeyValuePair<int, PayItemRow>(order, row));
				}
			}
			// Items are sorted by ascending order; List.Sort is unstable, so equal orders have no
			// fixed relative order.
			normals.Sort((a, b) => a.Key.CompareTo(b.Key));
			foreach (var pair in normals)
				AddSlot(slots, pair.Value, ShopItemType.Normal);

			return slots;
		}

		private void AddSlot(List<ShopItemSlot> slots, PayItemRow row, ShopItemType type)
		{
			// Null rows and rows without pay item args add no slot, so the list may be shorter
			// than the candidates.
			if (row == null)
				return;

			var args = billingModule.FindPayItemArgsById(row.ProductId);
			if (args == null)
				return;

			slots.Add(new ShopItemSlot
			{
				Row = row,
				PayItemArgs = args,
				Product = billingModule.FindProductById(row.ProductId),
				ShopItemType = type,
				SpecialBg = args.SpecialBg,
			});
		}

		public static CoinShopDialog Show(DialogOptions options = DialogOptions.AutoClose)
		{
			var dialog = new CoinShopDialog();
			dialog.Options = options;
			DialogModule.Show(dialog);
			return dialog;
		}
	}
}
