/*
 * Shows one special offer row, resolving its store product, pay item and offer settings to pick a
 * title variant and either a plain coin-discount layout or a booster package layout. The layout
 * choice, stored in isPackage, also decides which countdown text the timer chore updates each game
 * second; the chore ends once the offer module returns no remaining-time text. The buy button
 * stores the offer's product id in Params under "pid" before confirming, and the close button
 * cancels.
 */
namespace MT
{
    using Melvezo;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class SpecialOfferDialog : Dialog
    {
        // Fields

        [Injection]
        private BillingModule billingModule;
        [Injection]
        private SpecialOfferModule specialOfferModule;

        private Transform titleNormal;
        private Transform titleBlackFriday;
        private Text buttonText;

        private Transform discountRt;
        private Text discountCoinText;
        private Text discountPercentageText;
        private Text discountTimerText;

        private Transform packageRt;
        private Text packageCoinText;
        private Text packageDiscountPercentageText;
        private Transform packageBooster1;
        private Transform packageBooster2;
        private Transform packageBooster3;
        private Transform packageBooster4;
        private Transform packageBooster5;
        private Transform packageBooster6;
        private Text packageBooster1Count;
        private Text packageBooster2Count;
        private Text packageBooster3Count;
        private Text packageBooster4Count;
        private Text packageBooster5Count;
        private Text packageBooster6Count;
        private Text packageTimerText;

        private bool isPackage;

        [Managed]
        private Chore timerChore;

        // Properties

        public override string PrefabName => "UI/SpecialOfferDialog";

        /// <summary>
        /// Set by Show before DialogModule.Show, because OnSetup reads Id and ProductId1 from it.
        /// </summary>
        public Common.SpecialOfferRow Offer { get; protected set; }

        // Methods

        public static SpecialOfferDialog Show(Common.SpecialOfferRow offer, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new SpecialOfferDialog() { Offer = offer, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            titleNormal = Tr.FindChildByPath<Transform>("TitleFrame/Title");
            titleBlackFriday = Tr.FindChildByPath<Transform>("TitleFrame/BlackFriday");
            buttonText = Tr.FindChildByPath<Text>("BuyText");

            discountRt = Tr.FindChildByPath<RectTransform>("Discount");
            discountCoinText = Tr.FindChildByPath<Text>("Discount/Coin/Value");
            discountPercentageText = Tr.FindChildByPath<Text>("Discount/Percent");
            discountTimerText = Tr.FindChildByPath<Text>("Discount/Time/Num");

            packageRt = Tr.FindChildByPath<RectTransform>("Package");
            packageCoinText = Tr.FindChildByPath<Text>("Package/Coin/Base/Value");
            packageDiscountPercentageText = Tr.FindChildByPath<Text>("Package/Percent");
            packageTimerText = Tr.FindChildByPath<Text>("Package/Time/Num");

            packageBooster1 = Tr.FindChildByPath<RectTransform>("Booster_RNB");
            packageBooster2 = Tr.FindChildByPath<RectTransform>("Booster_Cube");
            packageBooster3 = Tr.FindChildByPath<RectTransform>("Booster_Bomb");
            packageBooster4 = Tr.FindChildByPath<RectTransform>("Booster_Scissors");
            packageBooster5 = Tr.FindChildByPath<RectTransform>("Booster_Hammer");
            packageBooster6 = Tr.FindChildByPath<RectTransform>("Booster_Eraser");
            packageBooster1Count = Tr.FindChildByPath<Text>("Booster_RNB/Num");
            packageBooster2Count = Tr.FindChildByPath<Text>("Booster_Cube/Num");
            packageBooster3Count = Tr.FindChildByPath<Text>("Booster_Bomb/Num");
            packageBooster4Count = Tr.FindChildByPath<Text>("Booster_Scissors/Num");
            packageBooster5Count = Tr.FindChildByPath<Text>("Booster_Hammer/Num");
            packageBooster6Count = Tr.FindChildByPath<Text>("Booster_Eraser/Num");

            // All four lookups use the offer row; only product is null-checked below, so the
            // others must resolve for this offer.
            SpecialOfferModule.SpecialOfferArgs offerArgs = specialOfferModule.FindSpecialOfferArgsById(Offer.Id);
            Common.PayItemRow payItem = billingModule.FindPayItemById(Offer.ProductId1);
            BillingModule.PayItemArgs payItemArgs = billingModule.FindPayItemArgsById(Offer.ProductId1);
            Common.ToyProductInfo product = billingModule.FindProductById(Offer.ProductId1);

            // Only the exact lowercase type "blackfriday" selects the alternate title; any other
            // type shows the normal one.
            bool isBlackFriday = offerArgs.Type == "blackfriday";
            titleNormal.SetActive(!isBlackFriday);
            titleBlackFriday.SetActive(isBlackFriday);

            // The store's localized price is preferred; without a product entry it falls back to
            // "$" plus the pay item's Price.
            TextExForLocalize.SetText(buttonText, product != null ? product.LocalizedPrice : "$" + payItem.Price);

            // Any nonzero booster count makes the offer a package. For example, Bomb 2 with all
            // others 0 gives isPackage true and the package layout with only the bomb booster
            // visible.
            isPackage = payItem.RocketAndButterfly != 0
                || payItem.Bomb != 0
                || payItem.Cube != 0
                || payItem.Eraser != 0
                || payItem.Scissors != 0
                || payItem.Hammer != 0;

            // Exactly one of the two layouts is active, so only its texts are filled below.
            discountRt.SetActive(!isPackage);
            packageRt.SetActive(isPackage);

            if (!isPackage)
            {
                TextExForLocalize.SetText(discountCoinText, payItem.TotalCoin.ToString());
                TextExForLocalize.SetText(discountPercentageText, payItemArgs.Discount + "%");
            }
            else
            {
                TextExForLocalize.SetText(packageCoinText, payItem.TotalCoin.ToString());
                TextExForLocalize.SetText(packageDiscountPercentageText, payItemArgs.Discount + "%");

                SetupBooster(packageBooster1, packageBooster1Count, payItem.RocketAndButterfly);
                SetupBooster(packageBooster2, packageBooster2Count, payItem.Cube);
                SetupBooster(packageBooster3, packageBooster3Count, payItem.Bomb);
                SetupBooster(packageBooster4, packageBooster4Count, payItem.Scissors);
                SetupBooster(packageBooster5, packageBooster5Count, payItem.Hammer);
                SetupBooster(packageBooster6, packageBooster6Count, payItem.Eraser);
            }

            PopupOpenSound = "PopUpShow02";
            timerChore = Chore.Execute(TimerChore);
            return true;
        }

        /// <summary>
        /// Hides a booster with count zero but still writes its text, so a count of 3 shows "x3"
        /// and a count of 0 writes a hidden "x0".
        /// </summary>
        private static void SetupBooster(Transform booster, Text countText, int count)
        {
            booster.SetActive(count != 0);
            TextExForLocalize.SetText(countText, "x" + count);
        }

        [Handler("./OkButton")]
        private void Handler_OkButton(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // The caller reads the product to buy from Params under "pid" after the dialog
            // confirms.
            Params.Add("pid", Offer.ProductId1); 
            Confirm();
        }

        [Handler("./CloseButton")] // X button
        private void Handler_CancelButton(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // 어떤 행동을 하던 닫는다
            Cancel();
        }

        [Handler("./NoticeKRButton")]
        private void Handler_NoticeKRButton(Melvezo.InputAssistant.Clicked msg)
        {
            // Opens a fixed terms page through Application.OpenURL, leaving the dialog state
            // unchanged.
            Application.OpenURL("https://m.terms.example/terms/60");
        }

        /// <summary>
        /// Both timer texts are activated because the layout choice is made by isPackage, and
        /// UpdateTime writes only the one that is visible. The loop stops the first time UpdateTime
        /// returns false.
        /// </summary>
        private IEnumerator TimerChore()
        {
            packageTimerText.SetActive(true);
            discountTimerText.SetActive(true);

            while (UpdateTime())
            {
                yield return WaitFor.GameSeconds(1f);
            }
        }

        private bool UpdateTime()
        {
            // A null or empty text means no time is left: both timers are blanked and false ends
            // TimerChore.
            string remainText = specialOfferModule.GetSpecialOfferRemainTimeText();
            if (remainText.IsNullOrEmpty())
            {
                TextExForLocalize.SetText(packageTimerText, string.Empty);
                TextExForLocalize.SetText(discountTimerText, string.Empty);
                return false;
            }

            if (isPackage)
            {
                TextExForLocalize.SetText(packageTimerText, remainText);
            }
            else
            {
                TextExForLocalize.SetText(discountTimerText, remainText);
            }
            return true;
        }
    }
}
