/*
 * Lets the player buy one of three boosters with in-game coins. Show creates the dialog with a
 * booster index and hands it to DialogModule. OnSetup then finds the child widgets, picks the
 * localized title, description and price for that index, and shows only the matching booster
 * image. Clicking OK takes one of two paths: if the coin balance covers Price, it runs the
 * purchase through PurchaseHelper and confirms or cancels on the result; otherwise it opens the
 * coin purchase sequence, whose callback cancels this dialog. The close button cancels directly.
 */
using Melvezo;
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using MT.Model;

namespace MT
{
    public class BoosterBuyDialog : Dialog
    {
        public override string PrefabName { get { return "UI/BoosterBuyDialog"; } }
        public int BoosterIndex { get; protected set; }
        protected Text TitleText;
        protected RectTransform Booster1Tr;
        protected RectTransform Booster2Tr;
        protected RectTransform Booster3Tr;
        protected Text DescText;
        protected Text OkButtonPriceText;
        public const int BOOSTER_ADD_COUNT = 3;
        /// <summary>
        /// Coin cost for the current BoosterIndex; it is set in OnSetup and compared with
        /// SyncResources.Coin in the OK handler.
        /// </summary>
        protected int Price;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            TitleText = Tr.FindChildByPath<Text>("TitleFrame/Text");
            Booster1Tr = Tr.FindChildByPath<RectTransform>("Booster1");
            Booster2Tr = Tr.FindChildByPath<RectTransform>("Booster2");
            Booster3Tr = Tr.FindChildByPath<RectTransform>("Booster3");
            DescText = Tr.FindChildByPath<Text>("DescText");
            OkButtonPriceText = Tr.FindChildByPath<Text>("OkButton/PriceText");

            // If BoosterIndex matches none of the three cases, the title and description keep
            // their prefab text, Price stays 0 and no booster image is shown.
            switch (BoosterIndex)
            {
                case (int)SyncResources.BoosterIndex.Booster1:
                    {
                        TextExForLocalize.SetLocalizedText(TitleText, "dialog_buyingbooster1");
                        TextExForLocalize.SetLocalizedText(DescText, "booster_desc1");

                        Price = BoosterOptions.Booster1Price;
                    }
                    break;
                case (int)SyncResources.BoosterIndex.Booster2:
                    {
                        TextExForLocalize.SetLocalizedText(TitleText, "dialog_buyingbooster2");
                        TextExForLocalize.SetLocalizedText(DescText, "booster_desc2");

                        Price = BoosterOptions.Booster2Price;
                    }
                    break;
                case (int)SyncResources.BoosterIndex.Booster3:
                    {
                        TextExForLocalize.SetLocalizedText(TitleText, "dialog_buyingbooster3");
                        TextExForLocalize.SetLocalizedText(DescText, "booster_desc3");

                        Price = BoosterOptions.Booster3Price;
                    }
                    break;
            }

            // Each SetActive compares the index with its own enum value, so a valid index leaves
            // exactly one booster image active.
            Booster1Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster1);
            Booster2Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster2);
            Booster3Tr.SetActive(BoosterIndex == (int)SyncResources.BoosterIndex.Booster3);
            TextExForLocalize.SetText(OkButtonPriceText, Price.ToString());
            return true;
        }

        [Handler("./OkButton")]
        IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            // A price equal to the balance counts as affordable; for example, Price 900 with 900
            // coins takes the purchase path.
            if (Price <= SyncResources.Coin)
            {
                SoundModule.PlaySound("PayCoin", 1);
                // The purchase kind comes from the booster index, and yielding the coroutine waits
                // until the purchase reports back through coroutine.Value.
                ChoreReturnEnumerator<bool> coroutine = PurchaseHelper.WaitForPurchaseReturn(SyncResources.BoosterIndexToPurchaseKind(BoosterIndex));
                yield return coroutine;
                // A failed or refused purchase cancels the dialog and stops the handler here.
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
                SoundModule.PlaySound("ButtonClick", 1);
                // Not enough coins: the coin purchase sequence opens with the no-coin message, and
                // the lambda passed as its last argument cancels this dialog.
                yield return DialogSequence.PurchaseCoin(true, I18N.GetText("dialog_noCoin"),
                    DialogOptions.AutoCloseChildDialog, null, null, () =>
                    {
                        Cancel(DialogCancelType.Cancel);
                    });
            }
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1);
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// The object initializer sets BoosterIndex and Options before DialogModule.Show receives
        /// the dialog, so the index OnSetup switches on is already in place.
        /// </summary>
        public static BoosterBuyDialog Show(int boosterIndex, DialogOptions options = DialogOptions.AutoClose)
        {
            var r = new BoosterBuyDialog()
            {
                BoosterIndex = boosterIndex,
                Options = options,
            };
            DialogModule.Show(r);
            return r;
        }
    }
}
