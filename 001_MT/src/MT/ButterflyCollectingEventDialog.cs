/*
 * A timed event dialog that shows content, hint and OK-label text, a countdown to EndTimeUtc and,
 * unless ranking mode is on, a progress bar with an arrow marker. Show sets the texts and end time
 * before calling DialogModule.Show. OnSetup binds the widgets, fills the texts and draws the timer
 * once, and Update redraws the timer on every call using the injected timeModule clock. Callers
 * can then push progress with SetProgress, swap banners with SetRankingMode and replace the
 * content with SetContentText. SetProgress does nothing while ranking mode is on, so switching
 * ranking mode on freezes the bar. OK confirms, and close cancels with the Close type.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class ButterflyCollectingEventDialog : Dialog
    {
        public override string PrefabName { get { return "UI/ButterflyCollectingEventDialog"; } }
        public string Content { get; protected set; }
        public string Hint { get; protected set; }
        public string OkButton { get; protected set; }
        /// <summary>
        /// Subtracted from timeModule.UniversalTime in UpdateTime, so it is expected in UTC.
        /// </summary>
        public System.DateTime EndTimeUtc { get; protected set; }
        /// <summary>
        /// MinValue, MaxValue and CurrentValue are written only by SetProgress, and keep their
        /// defaults until it runs outside ranking mode.
        /// </summary>
        public int MinValue { get; protected set; }
        public int MaxValue { get; protected set; }
        public int CurrentValue { get; protected set; }

        /// <summary>
        /// UpdateTime dereferences this clock, so it must be injected before OnSetup or Update
        /// runs.
        /// </summary>
        [Injection]
        TimeModule timeModule;
        protected RectTransform ContentTr;
        protected Text ContentText;
        protected Text HintText;
        protected RectTransform OkButtonTr;
        protected Text OkButtonText;
        protected RectTransform CloseButtonTr;
        protected RectTransform BannerTr;
        protected RectTransform RankingBannerTr;
        protected RectTransform ProgressTr;
        protected Image ProgressImage;
        protected Text CurrentValueText;
        protected Text TimeText;
        protected RectTransform ArrowTr;
        protected Text ArrowText;
        /// <summary>
        /// Starts false; SetRankingMode sets it, and SetProgress returns early while it is true.
        /// </summary>
        bool isRankingMode;
        /// <summary>
        /// This exponent below 1 bends the fill ahead of the linear value; for example, a linear
        /// 0.5 becomes 0.5^0.8, about 0.574.
        /// </summary>
        public const float EXPO = 0.8f;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            ContentTr = Tr.FindChildByName<RectTransform>("ContentText");
            ContentText = Tr.FindChildByName<Text>("ContentText");
            HintText = Tr.FindChildByPath<Text>("HintText");
            OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
            CloseButtonTr = Tr.FindChildByPath<RectTransform>("CloseButton");
            BannerTr = Tr.FindChildByPath<RectTransform>("Banner");
            RankingBannerTr = Tr.FindChildByPath<RectTransform>("BannerRanking");
            ProgressTr = Tr.FindChildByPath<RectTransform>("Progress");
            ProgressImage = Tr.FindChildByPath<Image>("Progress/Fill");
            CurrentValueText = Tr.FindChildByPath<Text>("Progress/CurrentValueText");
            TimeText = Tr.FindChildByPath<Text>("Timer/TimeText");
            ArrowTr = Tr.FindChildByPath<RectTransform>("Arrow");
            ArrowText = Tr.FindChildByPath<Text>("Arrow/Text");

            TextExForLocalize.SetText(ContentText, Content);
            TextExForLocalize.SetText(HintText, Hint);
            TextExForLocalize.SetText(OkButtonText, OkButton);

            // Draws the countdown once during setup so the timer text is filled before any Update
            // call.
            UpdateTime();

            return true;
        }

        public override void Update()
        {
            // Recomputes the remaining time on every call, so the countdown label tracks the
            // clock.
            UpdateTime();
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1, 0);
            // The close button cancels with the Close type, unlike the booster dialogs, which use
            // the Cancel type.
            Cancel(DialogCancelType.Close);
        }

        public static ButterflyCollectingEventDialog Show(string content, System.DateTime endTimeUtc,
            string hint, string ok, DialogOptions options = DialogOptions.AutoClose)
        {
            var r = new ButterflyCollectingEventDialog()
            {
                Hint = hint,
                EndTimeUtc = endTimeUtc,
                Content = content,
                OkButton = ok,
                Options = options,
            };
            DialogModule.Show(r);
            return r;
        }

        /// <summary>
        /// Only the fill and arrow use the curved value; the percent label and counter use the
        /// linear and raw values.
        /// </summary>
        public void SetProgress(int minValue, float currentValue, int maxValue)
        {
            if (isRankingMode)
            {
                return;
            }

            MinValue = minValue;
            MaxValue = maxValue;
            // The float is floored for storage and for the counter text; for example, 130.9
            // becomes 130.
            CurrentValue = Mathf.FloorToInt(currentValue);
            // The proportion result is clamped to [0,1], so the fill, arrow and percent never
            // leave the bar's range.
            float LinerValue = Mathf.Clamp01(Number.Proportion(minValue, currentValue, maxValue, 0f, 1f));
            float valueForUI = Mathf.Pow(LinerValue, EXPO);
            ProgressImage.fillAmount = valueForUI;
            // Both anchors move to the same x, which pins the arrow at the fill edge, and the x
            // offset is then zeroed so no earlier position shifts it.
            ArrowTr.anchorMin = ArrowTr.anchorMin.OverrideX(valueForUI);
            ArrowTr.anchorMax = ArrowTr.anchorMax.OverrideX(valueForUI);
            ArrowTr.anchoredPosition = ArrowTr.anchoredPosition.OverrideX(0);
            // The label uses the linear value, so 0.5 reads as 50% while the fill shows about 57%.
            TextExForLocalize.SetText(ArrowText, Mathf.FloorToInt(LinerValue * 100f) + "%");
            // The counter is measured from minValue; for example, min 100, current 130.9 and max
            // 200 read as 30/100.
            TextExForLocalize.SetText(CurrentValueText, (CurrentValue - minValue) + "/"
                + (maxValue - minValue));
        }

        /// <summary>
        /// hideCloseButton is independent of value and defaults to false, so any call without it
        /// shows the close button again.
        /// </summary>
        public void SetRankingMode(bool value, bool hideCloseButton = false)
        {
            ProgressTr.SetActive(!value);
            BannerTr.SetActive(!value);
            RankingBannerTr.SetActive(value);
            CloseButtonTr.SetActive(!hideCloseButton);
            isRankingMode = value;
        }

        /// <summary>
        /// Updates the stored Content together with the label, keeping the property in step with
        /// the displayed text.
        /// </summary>
        public void SetContentText(string value)
        {
            Content = value;
            TextExForLocalize.SetText(ContentText, value);
        }

        void UpdateTime()
        {
            var duration = EndTimeUtc - timeModule.UniversalTime;
            // Under one second remaining, including times past the end, the timer shows the end
            // title instead of a countdown.
            if (duration.TotalSeconds < 1d)
            {
                TextExForLocalize.SetLocalizedText(TimeText, "desc_timeEndTitle");
            }
            else
            {
                TextExForLocalize.SetLocalizedTimeSpanShort(TimeText, duration);
            }
        }
    }
}
