/*
 * Buys limited costumes with coins through the server and shows a reward dialog listing what was
 * gained. TryBuyItem checks the local coin balance, makes sure of a login and sends one purchase
 * request. On success it stores the costumes locally, calls the optional callback and opens
 * CostumeRewardDialogChore. The reward dialog fills a scroll list with spawned item views, picks a
 * title and description, waits for the dialog to close and then cleans up the views.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	/// <summary>
	/// 시즌코스튬, 커스텀(이벤트)코스튬 구매, 배송 로직
	/// </summary>
	public class LimitedCostumeModule : Module
	{
		[Injection]
		private ServerModule serverModule;
		
		/// <summary>
		/// A purchase bundle: the costumes to buy and the coin total sent with them as TotalPrice.
		/// </summary>
		public struct ItemInfo
		{
			public List<CostumeItem> Items;
			public int Price;
		}

		/// <summary>
		/// 코스튬 구입
		/// </summary>
		public IEnumerator TryBuyItem(ItemInfo itemInfo, Action funcOnSuccess = null)
        {
            // The coin check uses the local SyncResources.Coin; when coins are short, the coin
            // purchase dialog opens instead and nothing is sent.
            if (itemInfo.Price <= SyncResources.Coin)
            {
				InputBlockModule.Block(null, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
                yield return ServerModule.AssureLogin();

                // Each exit path calls InputBlockModule.Allow before showing its dialog; a failed
                // connection shows the network notice and sends nothing.
                if (false == serverModule.IsOpened)
                {	
                    InputBlockModule.Allow();
                    ClosableDialog dialog = ClosableDialog.Show("title_checkNetwork".GetText(), "desc_checkNetwork".GetText(), "btn_ok".GetText(), DialogOptions.AutoCloseChildDialog);
                    yield return DialogEx.WaitForClose(dialog);
                    yield break;
                }

                SyncReportModule.PurchaseCostumeReq req = new SyncReportModule.PurchaseCostumeReq();
                req.Costumes = itemInfo.Items;
                req.TotalPrice = itemInfo.Price;

                yield return WaitFor.Reply(req);
                yield return WaitFor.Update();

                InputBlockModule.Allow();

                if (true == req.Success)
                {
                    // On success the costumes are added to CostumeStorage and saved at once, then
                    // the callback runs, all before the reward dialog opens.
                    foreach (CostumeItem costumeItem in itemInfo.Items)
                        CostumeStorage.CollectCostumes.Add(costumeItem);
                    StorageModule.SaveNow<CostumeStorage>();

                    if (null != funcOnSuccess)
                        funcOnSuccess();

                    yield return CostumeRewardDialogChore(itemInfo.Items, "title_newCostumes".GetText(), "desc_newCostumes".GetText());
                }
                else
                {
                    ClosableDialog dialog = ClosableDialog.Show("title_checkNetwork".GetText(), "desc_checkNetwork".GetText(), "btn_ok".GetText(), DialogOptions.AutoCloseChildDialog);
                    yield return DialogEx.WaitForClose(dialog);
                }
            }
            else
            {
                yield return DialogSequence.PurchaseCoin(true, "dialog_noCoin".GetText(), DialogOptions.AutoCloseChildDialog);
            }
        }

        public static IEnumerator CostumeRewardDialogChore(List<CostumeItem> costumeItems, string title = null, string desc = null)
        {
            Dialog dialog = PrefabDialog.Show("UI/CostumeDialog", "QuestReward_Jingle", DialogOptions.AutoClose);

            List<CostumeItemView> itemViews = new List<CostumeItemView>();
            RectTransform contentTr = dialog.Tr.FindChildByPath<RectTransform>("Scroll View/Content");
            foreach (CostumeItem costumeItem in costumeItems)
                itemViews.Add(EntityPool<CostumeItemView>.Spawn(contentTr, costumeItem, CostumeState.Collected));

            Text titleText = dialog.Tr.FindChildByPath<Text>("TitleFrame/TitleText");
            if (false == string.IsNullOrEmpty(title))
            {
                titleText.SetText(title);
            }
            else
            {
                // Without a title, the text depends on the item count: several items give the
                // plural text, one Cosmetic gives the hair text, and any other single item gives
                // the singular costume text. This reads costumeItems[0], so the list must not be
                // empty when title or desc is missing.
                titleText.SetText(1 < costumeItems.Count ? "title_newCostumes".GetText() :
                                  costumeItems[0].ItemType == CostumeItemType.Cosmetic ? "title_newHair".GetText() : "title_newCostume".GetText());
            }

            Text descText = dialog.Tr.FindChildByPath<Text>("DescText");
            if (false == string.IsNullOrEmpty(desc))
            {
                descText.SetText(desc);
            }
            else
            {
                descText.SetText(1 < costumeItems.Count ? "desc_newCostumes".GetText() :
                                 costumeItems[0].ItemType == CostumeItemType.Cosmetic ? "desc_newHair".GetText() : "desc_newCostume".GetText());
            }

            Text okButtonText = dialog.Tr.FindChildByPath<Text>("OkButton/Text");
            okButtonText.SetLocalizedText("btn_ok");

            yield return DialogEx.WaitForClose(dialog);
            // Item views are cleaned up only after the dialog has closed.
            Smart.Cleanup(ref itemViews);
		}

		public IEnumerator CostumeRewardDialogChore(CostumeItem costumeItem, string title = null, string desc = null)
		{
			// Wraps one item in a list so the shared static version builds the dialog.
			yield return CostumeRewardDialogChore(new List<CostumeItem>() { costumeItem }, title, desc);
		}
	}
}
