/*
 * Offers a booster to the player, either to use one they already own or to buy it with coins. Show
 * passes the booster index to DialogModule. OnSetup loads the localized texts, sets a fixed price
 * for each booster, and chooses between use mode and buy mode, storing the choice in isBuying. In
 * use mode, the OK handler confirms at once. In buy mode, it follows the same coin check and
 * purchase flow as BoosterBuyDialog: purchase, then confirm or cancel on the result, or open the
 * coin purchase sequence when coins are short.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MT.Model;

namespace MT
{
    public class BoosterRecommendDialog : Dialog
    {
        public override string PrefabName { get { return "UI/BoosterRecommendDialog"; } }
        public int BoosterIndex { get; protected set; }
        protected Text TitleText;
        protected RectTransform Booster1Tr;
        protected RectTransform Booster2Tr;
        protected RectTransform Booster3Tr;
        protected Text DescTextUp;
        protected Text DescTextDown;
        protected RectTransform OkButtonGoldImageTr;
        protected RectTransform OkButtonPriceTr;
        protected Text OkButtonPriceText;
        protected RectTransform OkButtonUseTr;
        protected Text OkButtonUseText;
        public const int BOOSTER_ADD_COUNT = 3;
        /// <summary>
        /// Price is hard-coded per booster in OnSetup rather than read from BoosterOptions as in
        /// BoosterBuyDialog.
        /// </summary>
        protected int Price;
        /// <summary>
        /// Defaults to false (use mode); OnSetup sets it to true only when the player owns none of
        /// this booster, and the OK handler branches on it.
        /// </summary>
        bool isBuying = false;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            TitleText = Tr.FindChildByPath<Text>("TitleFrame/Text");
            Booster1Tr = Tr.FindChildByPath<RectTransform>("Booster1");
            Booster2Tr = Tr.FindChildByPath<RectTransform>("Booster2");
            Booster3Tr = Tr.FindChildByPath<RectTransform>("Booster3");
            DescTextUp = Tr.FindChildByPath<Text>("DescTextUp");
            DescTextDown = Tr.FindChildByPath<Text>("DescTextDown");
            OkButtonGoldImageTr = Tr.FindChildByPath<RectTransform>("OkButton/GoldImage");
            OkButtonPriceTr = Tr.FindChildByPath<RectTransform>("OkButton/PriceText");
            OkButtonPriceText = Tr.FindChildByPath<Text>("OkButton/PriceText");
            OkButtonUseTr = Tr.FindChildByPath<RectTransform>("OkButton/UseText");
            OkButtonUseText = Tr.FindChildByPath<Text>("OkButton/UseText");

            // These stay null for an index that matches no case, and are passed to SetText as
            // null.
            string titleText = null;
            string descTextUp = null;
            string descTextDown = null;

            switch (BoosterIndex)
            {
                case (int)SyncResources.BoosterIndex.Booster1:
                    {
                        // All three boosters share the same title and upper description; only the
                        // lower description and the price differ.
                        titleText = I18N.GetText("dialog_noGiveUp");
                        descTextUp = I18N.GetText("dialog_recommendPowerUp");
                        descTextDown = I18N.GetText("booster_desc1");

                        // Booster1 and Booster3 cost 1900 coins, and Booster2 costs 900.
                        Price = 1900;
                    }
                    break;
                case (int)SyncResources.BoosterIndex.Booster2:
                    {
                        titleText = I18N.GetText("dialog_noGiveUp");
                        descTextUp = I18N.GetText("dialog_recommendPowerUp");
                        descTextDown = I18N.GetText("booster_desc2");

                        Price = 900;
                    }
                    break;
                case (int)SyncResources.BoosterIndex.Booster3:
                    {
                        titleText = I18N.GetText("dialog_noGiveUp");
                        descTextUp = I18N.GetText("dialog_recommendPowerUp");
                        descTextDown = I18N.GetText("booster_desc3");

                        Price = 1900;
                    }
                    break;
            }

            TextExForLocalize.SetText(TitleText, titleText);
            Booster1Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster1);
            Booster2Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster2);
            Booster3Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster3);
            TextExForLocalize.SetText(DescTextUp, descTextUp);
            TextExForLocalize.SetText(DescTextDown, descTextDown);

            // Any owned count above zero switches the button to use mode, which hides the gold
            // image and price and shows the use text. For example, owning 2 of Booster2 shows use,
            // while owning 0 shows the price 900.
            if (0 < SyncResources.BoosterIndexToCount(BoosterIndex))
            {
                OkButtonGoldImageTr.SetActive(false);
                OkButtonPriceTr.SetActive(false);
                OkButtonUseTr.SetActive(true);
            }
            else
            {
                isBuying = true;
                OkButtonGoldImageTr.SetActive(true);
                OkButtonPriceTr.SetActive(true);
                // The price text is written only in buy mode, since in use mode it is hidden.
                TextExForLocalize.SetText(OkButtonPriceText, Price.ToString());
                OkButtonUseTr.SetActive(false);
            }
            return true;
        }

        [Handler("./OkButton")]
        IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            // The click sound plays on every path here, whereas BoosterBuyDialog plays the pay
            // sound instead when the player can afford the booster.
            SoundModule.PlaySound("ButtonClick", 1);
            if (isBuying)
            {
                // The same affordability rule applies here: a price equal to the coin balance is
                // enough to buy.
                if (Price <= SyncResources.Coin)
                {
                    // The purchase kind is derived from BoosterIndex; the handler waits on the
                    // coroutine and reads its bool Value to learn whether the purchase succeeded.
                    ChoreReturnEnumerator<bool> coroutine = PurchaseHelper.WaitForPurchaseReturn(SyncResources.BoosterIndexToPurchaseKind(BoosterIndex));
                    yield return coroutine;
                    if (coroutine.Value == false)
                    {
                        Cancel(DialogCancelType.Cancel);
                        yield break;
                    }
                    else
                    {
                        Confirm(DialogConfirmType.Ok);
                    }
                }
                else
                {
                    // Short of coins: the coin purchase sequence opens with the no-coin message,
                    // and its trailing lambda cancels this dialog.
                    yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"),
                        DialogOptions.AutoCloseChildDialog, null, null, () =>
                        {
                            Cancel(DialogCancelType.Cancel);
                        });
                }
            }
            else
            {
                // In use mode, confirming is all the OK button does; no coins or boosters change
                // in this handler.
                Confirm(DialogConfirmType.Ok);
            }
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1);
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// BoosterIndex is set in the initializer before DialogModule.Show, because OnSetup decides
        /// titles, price and mode from it.
        /// </summary>
        public static BoosterRecommendDialog Show(int boosterIndex, DialogOptions options = DialogOptions.AutoClose)
        {
            var r = new BoosterRecommendDialog()
            {
                BoosterIndex = boosterIndex,
                Options = options,
            };
            DialogModule.Show(r);
            return r;
        }
    }
}
