/*
 * Runs the in-game purchase flows as coroutines: the coin shop, special or limited offers, and the
 * piggy bank. Each flow checks login and runs a billing restore before it shows its picker dialog.
 * After the player confirms, it checks login again, resolves the product row and waits for a
 * BillingModule.PurchaseReq reply. On success it turns on coin tracking, dispatches purchase
 * messages, grants any costumes and shows a result dialog. On failure it shows an error and, when
 * the billing module reports an existing restorable item, runs a restore that shows its own
 * dialog. The picker dialogs are hidden after input and closed explicitly on every exit path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    public static class DialogSequence
    {
        /// <summary>
        /// Coin shop purchase coroutine. While it runs, the player status bar is raised above the
        /// dialog with Coin visible and its buttons disabled, and the original state is restored
        /// before any result UI. The caller's callbacks run as Exitable actions. funcOnCancel
        /// covers closing the shop, an unknown product and a failed purchase. funcOnSuccess runs
        /// only after a successful purchase. A failed login at either check ends the coroutine
        /// without calling any callback.
        /// </summary>
        public static IEnumerator PurchaseCoin(bool showCurrent, string description, DialogOptions dialogOptions = DialogOptions.AutoClose,
                                               Action funcOnSuccess = null, Action funcOnFail = null, Action funcOnCancel = null)
        {
            // If the player is not logged in, nothing is shown and the coroutine just ends.
            var isLogin = ConnectionModule.WaitForLoginReturn(false);
            yield return isLogin;
            if(!isLogin.Value)
            {
                yield break;
            }

            PlayerStatus playerStatus = GameSystem.FindModule<PlayerStatus>();
            StatusType curStatus = StatusType.None;
            bool curEnabled = false;
            // The lambda reads curStatus and curEnabled when it is invoked, not when it is
            // created, so it restores the values saved just below. The layer change is dispatched
            // with a 0.5 second delay, while the enable and visibility changes apply at once.
            Action resetAction = () =>
            {
                if(playerStatus != null)
                {
                    new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.DelayedDispatch(0.5f);
                    new PlayerStatus.SetEnableCall() { Enable = curEnabled }.Dispatch();
                    new PlayerStatus.SetVisibleCall() { VisibleStatus = curStatus }.Dispatch();
                }
            };
            // Without a PlayerStatus module the bar is left alone, and resetAction becomes a
            // no-op.
            if(playerStatus != null)
            {
                curStatus = playerStatus.CurVisibleStatus;
                curEnabled = playerStatus.IsStatusButtonsEnabled();
                new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = true }.Dispatch();
                new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();
                new PlayerStatus.SetVisibleCall() { VisibleStatus = StatusType.Coin }.Dispatch(); // 코인 / 다이아 표시
            }

            // 퍼즐모드나 스토리챕터에서 구매하는 경우를 대비해 미리 리스토어 동작
            yield return WaitFor.Reply(new BillingModule.RestoreReq());

            // AutoClose is masked out so the shop stays alive after input. This sequence can then
            // read its Params and decide when to Hide and Close it.
            var dialog = MT.CoinShopDialog.Show(dialogOptions & ~DialogOptions.AutoClose);
            yield return DialogEx.WaitForInput(dialog);

            // 닫기나 뒤로가기를 누른 경우, 롤백
            dialog.Hide();
            // Closing, pressing back, or confirming without a "pid" parameter counts as a cancel.
            if (!dialog.IsConfirmed || !dialog.Params.ContainsKey("pid"))
            {
                dialog.Close();
                resetAction();
                if(funcOnCancel != null) yield return Melvezo.Exitable.Action(funcOnCancel);
                yield break;
            }

            // 그 이후는 로그인 체크
            var isLogin1 = ConnectionModule.WaitForLoginReturn(false);
            // Login is checked again because the first check ran before the player spent time in
            // the shop.
            yield return isLogin1;
            if(!isLogin1.Value)
            {
                dialog.Close();
                resetAction();
                yield break;
            }

            string pid = dialog.Params["pid"];
            // The "type" parameter is parsed by enum member name, so it must match a ShopItemType
            // name exactly.
            ShopItemType type = (ShopItemType)Enum.Parse(typeof(ShopItemType), dialog.Params["type"]);
            MT.Common.PayItemRow payItem = null;
            // Linear search of the synced pay items, and the first row whose ProductId equals pid
            // wins.
            foreach(var item in SyncResources.PayItems)
            {
                if(item.ProductId == pid)
                {
                    payItem = item;
                    break;
                }
            }
            // An unknown pid is logged as an error and then handled like a cancel.
            if(payItem == null)
            {
                UnityEngine.Debug.LogErrorFormat("코인 구매 상품 pid가 잘못되었습니다. pid = {0}", pid);
                dialog.Close();
                resetAction();
                if(funcOnCancel != null) yield return Melvezo.Exitable.Action(funcOnCancel);
                yield break;
            }

            UnityEngine.Debug.Log("PURCHASE COIN : PURCHASE REQ");
            var req = new BillingModule.PurchaseReq();
            req.PayItem = payItem;
            // For most products the granted amount is the row's TotalCoin. For a piggy bank it is
            // the bank's current balance, which is also sent to billing as IntArg1.
            int coinCount = payItem.TotalCoin;
            if (type == ShopItemType.PiggyBank)
            {
                coinCount = PiggyBankModule.CurrentCoin;
                req.IntArg1 = coinCount;
            }
            // Suspends until billing replies, after which req.Success and req.ResultType are
            // filled in.
            yield return WaitFor.Reply(req);
            UnityEngine.Debug.Log("PURCHASE COIN : PURCHASE REQ END");

            // The shop and status bar are torn down before either outcome's dialogs, so success
            // and failure UI appear over the normal layout.
            dialog.Close();
            resetAction();

            if (req.Success)
            {
                // 코인관련 실시간 트래킹 활성화
                CoinStatus coinStatus = Melvezo.EntitySystem.Get<CoinStatus>();
                if (coinStatus != null)
                {
                    coinStatus.SetTrackMode(true);
                }

                // 스페셜 오퍼인지 판단
                if (type == ShopItemType.SpecialOffer)
                {
                    // 스페셜 오퍼를 완전히 구매한 경우라면 Offer Purchased 메시지 전송
                    new MT.SpecialOfferModule.SpecialOfferPurchased().Dispatch();
                }
                else if (type == ShopItemType.PiggyBank)
                {
                    new MT.PiggyBankModule.Purchased().Dispatch();
                }

                //라이브 이벤트 구매
                if (Melvezo.StringExtMethod.IsNullOrEmpty(payItem.Costumes) == false)
                {
                    // Costume grants use the pay item's comma-separated Costumes field together
                    // with the billing args for the same product.
                    CharacterViewModule cModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
                    WardrobeModule wModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
                    BillingModule bModule = Melvezo.GameSystem.FindModule<BillingModule>();

                    BillingModule.PayItemArgs args = bModule.FindPayItemArgsById(payItem.ProductId);

                    var costumeItems = new List<MT.Common.CostumeItem>();
                    // Empty entries are dropped and each remaining key is trimmed. With three
                    // keys, three CostumeItems go into the reward list.
                    var costumeKeys = payItem.Costumes.Split(Melvezo.Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var costumeKey in costumeKeys)
                    {
                        var cKey = costumeKey.Trim();
                        // Every key goes into the reward dialog list, even one that does not split
                        // into three parts.
                        costumeItems.Add(MT.Common.CostumeItem.FromUniqueKey(cKey));
                        var keys = cKey.Split(Melvezo.Separator.SLASH_SEPARATOR);

                        // Only keys with exactly three slash-separated parts are collected into
                        // the wardrobe and equipped. The middle part, keys[1], is used to look up
                        // the character to dress.
                        if (keys.Length == 3)
                        {
                            var item = MT.Common.CostumeItem.FromUniqueKey(cKey);
                            wModule.Collect(item);
                    
                            //자기 자신에게 장착
                            Character myChar = cModule.FindCharacter(keys[1]);
                            if (myChar != null)
                            {
                                myChar.SetCostume(item);
                                wModule.Set(item.ItemType, item.CharacterId, item);
                            }

                            // When the product's args name a ViewClone character, the same costume
                            // is also put on that clone and recorded in the wardrobe under the
                            // clone's id.
                            if (Melvezo.StringExtMethod.IsNullOrEmpty(args.ViewClone) == false)
                            {
                                Character cloneChar = cModule.FindCharacter(args.ViewClone);
                                if (cloneChar != null)
                                {
                                    cloneChar.SetCostume(item);
                                    wModule.Set(item.ItemType, args.ViewClone, item);
                                }
                            }
                        }
                    }

                    // The reward dialog appears only if at least one costume key was present.
                    if (0 < costumeItems.Count)
                    {
                        yield return LimitedCostumeModule.CostumeRewardDialogChore(costumeItems);
                    }
                }

                // The success callback runs before the result dialog opens.
                if(funcOnSuccess != null) yield return Melvezo.Exitable.Action(funcOnSuccess);

                // Shows the coinCount computed above, which for a piggy bank is the bank balance
                // rather than the row's TotalCoin.
                var resultDialog = PurchaseResultDialog.Show(payItem, coinCount, dialogOptions);
                yield return DialogEx.WaitForClose(resultDialog);

            }
            else
            {
                // Failure path: the coin failure text is shown first and waited on.
                yield return BasicDialog.Wait(I18N.GetText("dialog_buyCoinFail"), I18N.GetText("btn_ok"), dialogOptions);

                // When billing reports a restorable item, a restore runs with ProcessDialog set so
                // it can present its own UI.
                if (req.ResultType == BillingModule.ResultType.RestoreItemExists)
                {
                    yield return WaitFor.Reply(new BillingModule.RestoreReq() { ProcessDialog = true });
                }
                // The cancel callback also covers a failed purchase, and it runs after any
                // restore.
                if(funcOnCancel != null) yield return Melvezo.Exitable.Action(funcOnCancel);
            }
        }

        /// <summary>
        /// Offer purchase coroutine, following the same login, restore, dialog and billing steps as
        /// PurchaseCoin. It does not touch the player status bar and takes no callbacks.
        /// </summary>
        public static IEnumerator SpecialOffer(Common.SpecialOfferRow specialOfferRow, DialogOptions dialogOptions = DialogOptions.AutoClose)
        {
            var isLogin = ConnectionModule.WaitForLoginReturn(false);
            yield return isLogin;
            if (!isLogin.Value)
            {
                yield break;
            }

            // 퍼즐모드에서 구매하는 경우를 대비해 미리 리스토어 동작
            yield return WaitFor.Reply(new BillingModule.RestoreReq());

            var specialOfferModule = GameSystem.FindModule<SpecialOfferModule>();
            var offerArgs = specialOfferModule.FindSpecialOfferArgsById(specialOfferRow.Id);

            Dialog offerDialog = null;
            // Offer type "christmas" takes precedence. Otherwise any nonzero Priority selects a
            // limited-offer dialog whose prefab path is built from the type, so type "spring"
            // loads "UI/springOfferDialog". Priority 0 uses the regular special offer dialog.
            if(offerArgs.Type == "christmas")
            {
                offerDialog = ChristmasOfferDialog.Show(specialOfferRow, DialogOptions.AutoClose);
            }
            else if (offerArgs.Priority != 0)
            {
                offerDialog = LimitedOfferDialog.Show(specialOfferRow, $"UI/{offerArgs.Type}OfferDialog", DialogOptions.AutoClose);
            }
            else
            {
                offerDialog = MT.SpecialOfferDialog.Show(specialOfferRow, DialogOptions.AutoClose);
            }

            // These dialogs are opened with AutoClose, so the sequence waits for close instead of
            // input and then reads IsConfirmed and Params.
            yield return DialogEx.WaitForClose(offerDialog);

            offerDialog.Hide();

            // Not confirming, or confirming without a "pid", ends the flow with no message.
            if (!offerDialog.IsConfirmed || !offerDialog.Params.ContainsKey("pid"))
            {
                offerDialog.Close();
                yield break;
            }

            // Login is re-checked after the player's choice, before money is involved.
            var isLogin2 = ConnectionModule.WaitForLoginReturn(false);
            yield return isLogin2;
            if(!isLogin2.Value)
            {
                offerDialog.Close();
                yield break;
            }

            string pid = offerDialog.Params["pid"];
            MT.Common.PayItemRow payItem = null;
            // Same first-match product lookup as in PurchaseCoin, and an unknown pid is logged and
            // abandoned.
            foreach (var item in SyncResources.PayItems)
            {
                if (item.ProductId == pid)
                {
                    payItem = item;
                    break;
                }
            }
            if (payItem == null)
            {
                UnityEngine.Debug.LogErrorFormat("코인 구매 상품 pid가 잘못되었습니다. pid = {0}", pid);
                offerDialog.Close();
                yield break;
            }

            var req = new BillingModule.PurchaseReq();
            req.PayItem = payItem;
            yield return WaitFor.Reply(req);

            // 구매 성공/실패 모두 다이얼로그 닫아야 한다.
            offerDialog.Close();
            
            // On success, coin tracking is enabled just as in the coin shop flow.
            if (req.Success)
            {
                // 코인관련 실시간 트래킹 활성화
                CoinStatus coinStatus = Melvezo.EntitySystem.Get<CoinStatus>();
                if (coinStatus != null)
                {
                    coinStatus.SetTrackMode(true);
                }

                // 스페셜 오퍼를 완전히 구매한 경우라면 Offer Purchased 메시지 전송
                if (specialOfferModule.IsPurchaseFinishedOffer(specialOfferRow.Id))
                {
                    // Purchase messages are sent only once the offer is fully purchased. Priority
                    // picks the message that matches the limited or regular dialog chosen earlier.
                    if(offerArgs.Priority != 0)
                    {
                        new SpecialOfferModule.LimitedOfferPurchased().Dispatch();
                    }
                    else
                    {
                        new MT.SpecialOfferModule.SpecialOfferPurchased().Dispatch();
                    }
                }

                //라이브 이벤트 구매
                if (Melvezo.StringExtMethod.IsNullOrEmpty(payItem.Costumes) == false)
                {
                    // Costume keys are granted, equipped and mirrored to the ViewClone character
                    // exactly as in PurchaseCoin.
                    CharacterViewModule cModule = Melvezo.GameSystem.FindModule<CharacterViewModule>();
                    WardrobeModule wModule = Melvezo.GameSystem.FindModule<WardrobeModule>();
                    BillingModule bModule = Melvezo.GameSystem.FindModule<BillingModule>();

                    BillingModule.PayItemArgs args = bModule.FindPayItemArgsById(payItem.ProductId);

                    var costumeItems = new List<MT.Common.CostumeItem>();
                    var costumeKeys = payItem.Costumes.Split(Melvezo.Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var costumeKey in costumeKeys)
                    {
                        var cKey = costumeKey.Trim();
                        costumeItems.Add(MT.Common.CostumeItem.FromUniqueKey(cKey));
                        var keys = cKey.Split(Melvezo.Separator.SLASH_SEPARATOR);

                        if (keys.Length == 3)
                        {
                            var item = MT.Common.CostumeItem.FromUniqueKey(cKey);
                            wModule.Collect(item);
                    
                            //자기 자신에게 장착
                            Character myChar = cModule.FindCharacter(keys[1]);
                            if (myChar != null)
                            {
                                myChar.SetCostume(item);
                                wModule.Set(item.ItemType, item.CharacterId, item);
                            }

                            if (Melvezo.StringExtMethod.IsNullOrEmpty(args.ViewClone) == false)
                            {
                                Character cloneChar = cModule.FindCharacter(args.ViewClone);
                                if (cloneChar != null)
                                {
                                    cloneChar.SetCostume(item);
                                    wModule.Set(item.ItemType, args.ViewClone, item);
                                }
                            }
                        }
                    }

                    if (0 < costumeItems.Count)
                    {
                        yield return LimitedCostumeModule.CostumeRewardDialogChore(costumeItems);
                    }
                }

                // This result dialog overload is given no coin count, unlike the coin shop and
                // piggy bank flows.
                var dialog = PurchaseResultDialog.Show(payItem, dialogOptions);
                yield return DialogEx.WaitForClose(dialog);
            }
            else
            {
                yield return BasicDialog.Wait(I18N.GetText("dialog_buySpecialFail"), I18N.GetText("btn_ok"), dialogOptions);
                // A restorable item found during a failed purchase triggers a restore that shows
                // its own dialog.
                if (req.ResultType == BillingModule.ResultType.RestoreItemExists)
                {
                    yield return WaitFor.Reply(new BillingModule.RestoreReq() { ProcessDialog = true });
                }
            }
        }

        /// <summary>
        /// Piggy bank purchase coroutine. The caller passes the current bank balance and a display
        /// price, and the balance is capped to the row's ArgMax before use.
        /// </summary>
        public static IEnumerator BuyPiggyBank(Common.PayItemRow payItemRow,
                                               int curCoin,
                                               string price,
                                               bool showProgressBar,
                                               DialogOptions dialogOptions = DialogOptions.AutoClose)
        {
            var isLogin = ConnectionModule.WaitForLoginReturn(false);
            yield return isLogin;
            if (!isLogin.Value)
            {
                yield break;
            }

            // 퍼즐모드에서 구매하는 경우를 대비해 미리 리스토어 동작
            yield return WaitFor.Reply(new BillingModule.RestoreReq());

            // The dialog and purchase never use more than ArgMax. For example, with ArgMax 5000
            // and curCoin 7200, 5000 is shown and purchased.
            curCoin = Mathf.Min(payItemRow.ArgMax, curCoin);

            // AutoCloseChildDialog is passed here instead of AutoClose, and the dialog is still
            // hidden and closed explicitly below.
            var buyPiggyBankDialog = BuyPiggyBankDialog.Show(payItemRow.ArgMin, payItemRow.ArgMax, curCoin, payItemRow.ProductId, price, showProgressBar, DialogOptions.AutoCloseChildDialog);
            yield return DialogEx.WaitForClose(buyPiggyBankDialog);
            buyPiggyBankDialog.Hide();
            
            // A zero balance is treated like a cancel even when the player confirmed.
            if(!buyPiggyBankDialog.IsConfirmed || curCoin == 0)
            {
                buyPiggyBankDialog.Close();
                yield break;
            }

            var isLogin2 = ConnectionModule.WaitForLoginReturn(false);
            yield return isLogin2;
            if(!isLogin2.Value)
            {
                buyPiggyBankDialog.Close();
                yield break;
            }

            var req = new BillingModule.PurchaseReq();
            req.PayItem = payItemRow;
            // The capped balance is sent to billing as IntArg1, so the amount bought matches the
            // amount shown.
            req.IntArg1 = curCoin;
            yield return WaitFor.Reply(req);

            buyPiggyBankDialog.Close();

            if (req.Success)
            {
                // 코인관련 실시간 트래킹 활성화
                CoinStatus coinStatus = Melvezo.EntitySystem.Get<CoinStatus>();
                if (coinStatus != null)
                {
                    coinStatus.SetTrackMode(true);
                }

                var dialog = PurchaseResultDialog.Show(payItemRow, curCoin, dialogOptions);
                yield return DialogEx.WaitForClose(dialog);
                // The Purchased message is dispatched only after the result dialog closes.
                // PurchaseCoin dispatches it before showing costumes and results.
                new MT.PiggyBankModule.Purchased().Dispatch();
            }
            else
            {
                yield return BasicDialog.Wait(I18N.GetText("dialog_buyCoinFail"), I18N.GetText("btn_ok"), dialogOptions);
                if (req.ResultType == BillingModule.ResultType.RestoreItemExists)
                {
                    yield return WaitFor.Reply(new BillingModule.RestoreReq() { ProcessDialog = true });
                }
            }
        }
    }
}
