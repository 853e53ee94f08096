/*
 * Dialog for hearts: buying one with gold, getting one from an ad, or closing with a send or
 * request choice. Show stores price and options, and OnSetup resets Order to None, looks up the
 * child elements and calls SetupDialog. SetupDialog records Heart.CurrentState and picks images,
 * buttons and texts for either normal or infinite hearts. The button handlers set Order before
 * cancelling, so code that reads Order after the dialog closes can tell whether a send or a
 * request was chosen. Heart.StateUpdated triggers a rebuild when the count or infinite status
 * changed and otherwise only a text refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Common;
using MT.Model;


namespace MT
{
    public class BuyHeartDialog : Dialog
    {
        #region Attributes
        protected RectTransform OkButton;
        protected RectTransform AdWatchButton;
        protected RectTransform PlayButton;
        protected RectTransform SendButton;
        protected RectTransform RequestButton;
        protected RectTransform Description;
        protected RectTransform HeartImage;
        protected RectTransform InfiniteHeartImage;
        protected Text TitleText;
        protected Text GoldPriceText;
        protected Text HeartCountText;
        protected Text DescriptionText;

        [Injection]
        private AdModule adModule = null;
        
        /// <summary>
        /// State recorded by the last SetupDialog; the StateUpdated handler compares its Count and
        /// InfiniteStatus with the current state.
        /// </summary>
        private Heart.State heartState;

        private const float DESCRIPTION_HEIGHT_PER_LINE = 40.0f;

        private const string REMAIN_TIME_TEXT = "<color=#972CD4FF><size=28><b>{0}</b></size></color>";
        #endregion Attributes


        #region Properties
        public override string PrefabName
        {
            get { return "UI/BuyHeartDialog"; }
        }

        public int GoldPrice
        {
            get;
            protected set;
        }


        /// <summary>
        /// 하트 전송/요청 명령
        /// </summary>
        public HeartTransfer.Order Order
        {
            get;
            protected set;
        }
        #endregion Properties


        #region Methods
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // Reset on every setup so no earlier value carries over; only SendButton and
            // RequestButton change it to something other than None.
            Order = HeartTransfer.Order.None;

            OkButton = Tr.FindChildByPath<RectTransform>("OkButton");
            AdWatchButton = Tr.FindChildByPath<RectTransform>("AdWatchButton");
            PlayButton = Tr.FindChildByPath<RectTransform>("PlayButton");
            SendButton = Tr.FindChildByPath<RectTransform>("SendButton");
            RequestButton = Tr.FindChildByPath<RectTransform>("RequestButton");
            Description = Tr.FindChildByPath<RectTransform>("Content/Description");
            HeartImage = Tr.FindChildByPath<RectTransform>("Content/Heart/Image");
            InfiniteHeartImage = Tr.FindChildByPath<RectTransform>("Content/Heart/ImageAlter");
            TitleText = Tr.FindChildByPath<Text>("TitleFrame/TitleText");
            GoldPriceText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
            HeartCountText = Tr.FindChildByPath<Text>("Content/Heart/HeartCount");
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
            // Order goes back to None so a dialog closed for an ad is not read as a send or
            // request.
            adModule.Show(AdKind.BonusHeart);
            Order = HeartTransfer.Order.None;
            Cancel(DialogCancelType.Cancel);
        }


        [Handler(Path = "./PlayButton")]
        private void Handler_PlayButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // Dispatches a call to play the current stage and then cancels, leaving Order as it
            // was.
            PlayStageMenu.PlayCurrentStageCall call = new PlayStageMenu.PlayCurrentStageCall();
            call.Dispatch(null);

            Cancel(DialogCancelType.Cancel);
        }


        [Handler(Path = "./SendButton")]
        private void Handler_SendButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // Order is set before Cancel so it already reads Send when the cancellation is
            // handled.
            Order = HeartTransfer.Order.Send;
            Cancel(DialogCancelType.Cancel);
        }


        [Handler(Path = "./RequestButton")]
        private void Handler_RequestButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            Order = HeartTransfer.Order.Request;
            Cancel(DialogCancelType.Cancel);
        }


        [Handler(Path = "./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            Order = HeartTransfer.Order.None;
            Cancel(DialogCancelType.Cancel);
        }

        [Handler]
        private void Handler(Heart.StateUpdated msg)
        {
            // Rebuilds when either the count or the infinite status differs from the recorded
            // state; otherwise only the text for the current mode is rewritten so its timer stays
            // current.
            if (Heart.CurrentState.Count != heartState.Count ||
                Heart.CurrentState.InfiniteStatus != heartState.InfiniteStatus)
            {
                SetupDialog();
            }
            else if (heartState.InfiniteStatus == true)
            {
                SetupInifiniteHeartText();
            }
            else
            {
                SetupHeartText();
            }
        }

        public static BuyHeartDialog Show(int goldPrice, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            // Price and options are set before the dialog is handed to DialogModule.Show.
            BuyHeartDialog dialog = new BuyHeartDialog();
            dialog.GoldPrice = goldPrice;
            dialog.Options = options;

            DialogModule.Show(dialog);
            return dialog;
        }


        private void SetupDialog()
        {
            heartState = Heart.CurrentState;

            HeartImage.SetActive(!heartState.InfiniteStatus);
            InfiniteHeartImage.SetActive(heartState.InfiniteStatus);

            // The gold purchase is offered only without infinite hearts and with a count of 0.
            if (heartState.InfiniteStatus == false && heartState.Count == 0)
            {
                GoldPriceText.SetText(GoldPrice.ToString());
                OkButton.SetActive(true);
            }
            else
            {
                OkButton.SetActive(false);
            }

            // The ad button needs the same condition plus an available ad, and the ad is loaded as
            // soon as the button is shown.
            bool adWatchButtonActive = heartState.InfiniteStatus == false && heartState.Count == 0 && adModule.IsAvailable(AdKind.BonusHeart);
            AdWatchButton.SetActive(adWatchButtonActive);
            if (adWatchButtonActive == true)
            {
                adModule.Load(AdKind.BonusHeart);
            }

            // The play button is hidden on every setup, whatever the heart state.
            PlayButton.SetActive(false);

            HeartCountText.SetText(heartState.Count.ToString());
            // The count text is hidden while hearts are infinite, matching the switch to the
            // infinite heart image above.
            HeartCountText.gameObject.SetActive(!heartState.InfiniteStatus);

            if (heartState.InfiniteStatus == true)
            {
                SetupInifiniteHeartText();
            }
            else
            {
                SetupHeartText();
            }
        }


        private void SetupInifiniteHeartText()
        {
            TitleText.SetLocalizedText("desc_heartUnlimitedTitle");
            // Builds the description, a new line, then the timer label, a colon and the infinite
            // remaining time wrapped in REMAIN_TIME_TEXT.
            DescriptionText.SetText(string.Format("{0}\n{1}: {2}", I18N.GetText("desc_heartUnlimited"),
                                                                    I18N.GetText("dialog_timerLeft"),
                                                                    string.Format(REMAIN_TIME_TEXT, Heart.GetInfiniteRemainTimeString(0L))));

            Description.sizeDelta = new Vector2(Description.sizeDelta.x, 80.0f);
        }


        private void SetupHeartText()
        {
            string title, description;
            bool useRemainTime;

            // Exactly 5 hearts selects the full texts with no timer; any other count adds the
            // charge remaining time on a second line.
            switch (heartState.Count)
            {
                case 5:
                    title = I18N.GetText("desc_heartFullTitle");
                    description = I18N.GetText("desc_heartFull");
                    useRemainTime = false;
                    break;

                default:
                    title = I18N.GetText("desc_heartTitle");
                    description = I18N.GetText("desc_heartNext");
                    useRemainTime = true;
                    break;
            }

            TitleText.SetText(title);
            DescriptionText.SetText(useRemainTime == true ?
                                        string.Format("{0}\n{1}", description,
                                                                    string.Format(REMAIN_TIME_TEXT, Heart.GetChargeRemainTimeString())) :
                                        description);

            // Height set to 80 regardless of line count, the same as for the infinite text.
            Description.sizeDelta = new Vector2(Description.sizeDelta.x, 80.0f);
        }
        #endregion Methods
    }
}
