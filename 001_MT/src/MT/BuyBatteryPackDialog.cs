/*
 * Dialog for buying a battery pack with gold or getting one by watching an ad. Show stores the
 * price and options before handing the dialog to DialogModule, and OnSetup looks up the child
 * elements and then calls SetupDialog, which reads GoldPrice. SetupDialog records
 * BatteryPack.CurrentCount and picks the buttons from it, and SetupText writes the title and
 * description from that same count. On each BatteryPack.StateUpdated the dialog is rebuilt when
 * the count changed and otherwise only its texts are rewritten.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Common;
using MT.Model;


namespace MT
{
    public class BuyBatteryPackDialog : Dialog
    {
        #region Attributes
        protected RectTransform OkButton;
        protected RectTransform AdWatchButton;
        protected RectTransform Description;
        protected Text TitleText;
        protected Text GoldPriceText;
        protected Text BatteryPackCountText;
        protected Text DescriptionText;

        [Injection]
        private AdModule adModule = null;

        /// <summary>
        /// Count recorded by the last SetupDialog; SetupText and the StateUpdated handler read it.
        /// </summary>
        private int batteryPackCount;

        private const float DESCRIPTION_HEIGHT_PER_LINE = 40.0f;

        private const string REMAIN_TIME_TEXT = "<color=#972CD4FF><size=28><b>{0}</b></size></color>";
        #endregion Attributes


        #region Properties
        public override string PrefabName
        {
            get { return "UI/BuyBatteryPackDialog"; }
        }

        public int GoldPrice
        {
            get;
            protected set;
        }
        #endregion Properties


        #region Methods
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            OkButton = Tr.FindChildByPath<RectTransform>("OkButton");
            AdWatchButton = Tr.FindChildByPath<RectTransform>("AdWatchButton");
            Description = Tr.FindChildByPath<RectTransform>("Content/Description");
            TitleText = Tr.FindChildByPath<Text>("TitleFrame/TitleText");
            GoldPriceText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            BatteryPackCountText = Tr.FindChildByPath<Text>("Content/BatteryPack/BatteryPackCount");
            DescriptionText = Tr.FindChildByPath<Text>("Content/Description");

            SetupDialog();

            return true;
        }


        [Handler(Path = "./OkButton")]
        private void Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Plays a different sound depending on whether the coin balance reaches 900; the
            // dialog confirms in both cases.
            if (SyncResources.Coin >= 900)
            {
                SoundModule.PlaySound("PayCoin");
            }
            else
            {
                SoundModule.PlaySound("ButtonClick");
            }

            Confirm(DialogConfirmType.Ok);
        }


        [Handler(Path = "./AdWatchButton")]
        private void Handler_AdWatchButton(InputAssistant.Clicked msg)
        {
            // Cancel runs right after adModule.Show returns, so the dialog closes as cancelled as
            // soon as the ad is started.
            adModule.Show(AdKind.BonusBatteryPack);
            Cancel(DialogCancelType.Cancel);
        }


        [Handler(Path = "./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        [Handler]
        private void Handler(BatteryPack.StateUpdated msg)
        {
            // A changed count needs a full rebuild for the buttons; an equal count only refreshes
            // the text, which keeps the remaining-time line current.
            if (BatteryPack.CurrentCount != batteryPackCount)
            {
                SetupDialog();
            }
            else
            {
                SetupText();
            }
        }


        public static BuyBatteryPackDialog Show(int goldPrice, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            // GoldPrice and Options are set before the dialog is handed to DialogModule.Show.
            BuyBatteryPackDialog dialog = new BuyBatteryPackDialog();
            dialog.GoldPrice = goldPrice;
            dialog.Options = options;

            DialogModule.Show(dialog);
            return dialog;
        }


        private void SetupDialog()
        {
            batteryPackCount = BatteryPack.CurrentCount;

            // The gold purchase is offered only when no pack is left.
            if (batteryPackCount == 0)
            {
                GoldPriceText.SetText(GoldPrice.ToString());
                OkButton.SetActive(true);
            }
            else
            {
                OkButton.SetActive(false);
            }

            // The ad button needs a count of 0 and an available ad as well; when it is shown the
            // ad is loaded before any click.
            bool adWatchButtonActive = (batteryPackCount == 0) && adModule.IsAvailable(AdKind.BonusBatteryPack);
            AdWatchButton.SetActive(adWatchButtonActive);
            if (adWatchButtonActive == true)
            {
                adModule.Load(AdKind.BonusBatteryPack);
            }

            BatteryPackCountText.SetText(batteryPackCount.ToString());

            SetupText();
        }


        private void SetupText()
        {
            string title, description;
            bool useRemainTime;

            // A count of exactly 5 selects the full texts with no timer; every other count, 0
            // included, adds the charge remaining time on a second line.
            switch (batteryPackCount)
            {
                case 5:
                    title = I18N.GetText("desc_batteryFullTitle");
                    description = I18N.GetText("desc_batteryFull");
                    useRemainTime = false;
                    break;

                default:
                    title = I18N.GetText("desc_batteryTitle");
                    description = I18N.GetText("desc_batteryNext");
                    useRemainTime = true;
                    break;
            }

            TitleText.SetText(title);
            DescriptionText.SetText(useRemainTime == true ?
                                        string.Format("{0}\n{1}", description,
                                                                    string.Format(REMAIN_TIME_TEXT, BatteryPack.GetChargeRemainTimeString())) :
                                        description);

            // The description height is set to 80 whatever the text's line count.
            Description.sizeDelta = new Vector2(Description.sizeDelta.x, 80.0f);
        }
        #endregion Methods
    }
}
