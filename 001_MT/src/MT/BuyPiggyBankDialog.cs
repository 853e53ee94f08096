/*
 * Shows a piggy-bank purchase dialog built from a minimum, maximum and current saved amount, a
 * product id, a price text and a flag choosing a progress bar or a plain saved-amount label. Show
 * sets all of these as properties before handing the dialog to DialogModule, because OnSetup reads
 * them. OnSetup finds the prefab's children, starts the countdown chore, and derives the button
 * lock state, threshold labels, minimum marker position, step panel and description from them.
 * InAnimation later sets the bar fill with the same easing that placed the marker. The button
 * handlers confirm, cancel, show a guide dialog or open an external page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Melvezo;

using UnityEngine.Events;
using System;

using MT.Common;
using MT.Model;

namespace MT
{
    public class BuyPiggyBankDialog : Dialog
    {
        /// <summary>
        /// Injected module used only by UpdateTime to read the remaining-time text.
        /// </summary>
        [Injection]
        PiggyBankModule piggyBankModule;
        Transform titleA;
        Transform titleB;
        Button okButton;
        UIEffect okButtonEffect;
        Transform okButtonLockTr;
        Transform spacerTr;

        Text buttonText;

        RectTransform progress;

        Text arrow1Text;
        Text arrow2Text;
        Text arrow3Text;

        RectTransform arrow2;

        Image fill;

        Text coinNum;

        RectTransform savedMoney;
        Text savedMoneyText;

        Transform timerTr;
        Text timerText;

        Text description;

        Transform step1;
        Transform step2;
        Transform step3;

        /// <summary>
        /// Runs TimerChore. It is started in OnSetup and marked Managed.
        /// </summary>
        [Managed]
        Chore timerChore;

        public override string PrefabName { get { return "UI/BuyPiggyBankDialog"; } }

        public int MinValue { get; protected set; }
        public int MaxValue { get; protected set; }
        public int CurValue { get; protected set; }
        public string ProductId { get; protected set; }
        public string Price { get; protected set; }
        public bool ShowProgressBar { get; protected set; }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            titleA = Tr.FindChildByPath<Transform>("Title2");
            titleB = Tr.FindChildByPath<Transform>("Title");
            okButton = Tr.FindChildByPath<Button>("OkButton");
            okButtonEffect = Tr.FindChildByPath<UIEffect>("OkButton");
            okButtonLockTr = Tr.FindChildByPath<Transform>("OkButton/Lock");
            spacerTr = Tr.FindChildByPath<Transform>("OkButton/Spacer1");
            buttonText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");

            progress = Tr.FindChildByPath<RectTransform>("Progress");

            arrow1Text = Tr.FindChildByPath<Text>("Progress/Arrow1/Text");
            arrow2Text = Tr.FindChildByPath<Text>("Progress/Arrow2/Text");
            arrow3Text = Tr.FindChildByPath<Text>("Progress/Arrow3/Text");

            arrow2 = Tr.FindChildByPath<RectTransform>("Progress/Arrow2");

            savedMoney = Tr.FindChildByPath<RectTransform>("SavedMoney");
            savedMoneyText = Tr.FindChildByPath<Text>("SavedMoney/CoinNum");

            fill = Tr.FindChildByPath<Image>("Progress/Fill Area/Fill");
            coinNum = Tr.FindChildByPath<Text>("Progress/CoinNum");

            timerTr = Tr.FindChildByPath<Transform>("Timer");
            timerText = Tr.FindChildByPath<Text>("Timer/Text");

            description = Tr.FindChildByPath<Text>("Description");

            step1 = Tr.FindChildByPath<Transform>("Step1");
            step2 = Tr.FindChildByPath<Transform>("Step2");
            step3 = Tr.FindChildByPath<Transform>("Step3");

            // The timer starts during setup and refreshes once per game second until the module
            // returns no remaining-time text.
            timerChore = Chore.Execute(TimerChore);

            // A title is shown only when the product id equals one of two fixed ids. Any other id
            // leaves both titles inactive.
            titleA.SetActive(ProductId == "com.cyletix.melvezo.runwaystory_0041_piggybank");
            titleB.SetActive(ProductId == "com.cyletix.melvezo.runwaystory_0042_piggybank");

            // The local named enabled is true only when something is saved but less than the
            // minimum. In that case the Button component is disabled, the lock and UIEffect are
            // shown and the spacer is hidden. Example with min 100: cur 50 locks the button, while
            // cur 0 or 150 leaves it clickable.
            var enabled = (CurValue != 0 && CurValue < MinValue);
            okButton.enabled = !enabled;
            okButtonEffect.enabled = enabled;
            okButtonLockTr.SetActive(enabled);
            spacerTr.SetActive(!enabled);

            // With nothing saved, the button shows the OK label. Otherwise it shows the purchase
            // label, a space and the price text.
            buttonText.SetText(CurValue == 0 ? I18N.GetText("btn_ok") : I18N.GetText("btn_purchsePiggy") + " " + Price);

            arrow1Text.SetText("0");
            // "###,##0" groups thousands and still prints a lone zero, so 12345 gives "12,345" and
            // 0 gives "0".
            arrow2Text.SetText(MinValue.ToString("###,##0"));
            arrow3Text.SetText(MaxValue.ToString("###,##0"));

            // The ease receives min/max as both the value and the threshold. Subtracting 0.5 turns
            // its 0..1 result into an offset from the bar's middle, scaled by the bar width: 0.5
            // gives x = 0 and 1.0 gives half the width to the right. The y position is kept.
            var percent2 = PiggyBankModule.PiggyBarEase((float)MinValue / (float)MaxValue, (float)MinValue / (float)MaxValue) - 0.5f;
            arrow2.anchoredPosition = new Vector2(percent2 * progress.rect.width, arrow2.anchoredPosition.y);

            coinNum.SetText(CurValue.ToString("###,##0"));
            savedMoneyText.SetText(CurValue.ToString("###,##0"));

            // Exactly one of the progress bar and the saved-amount label is active.
            progress.SetActive(ShowProgressBar);
            savedMoney.SetActive(!ShowProgressBar);

            // Step 1 covers amounts below min. Step 2 covers min up to, but not including, max.
            // Step 3 covers only an amount exactly equal to max, so an amount above max activates
            // no step panel.
            step1.SetActive(CurValue < MinValue);
            step2.SetActive(CurValue >= MinValue && CurValue < MaxValue);
            step3.SetActive(CurValue == MaxValue);

            // The step panels are checked in order. Every case where neither step1 nor step2 is
            // active, including amounts above max, gets the step-3 text.
            description.SetText(step1.GetActiveSelf() ? I18N.GetText("desc_piggyBank_step1") : step2.GetActiveSelf() ? I18N.GetText("desc_piggyBank_step2") : I18N.GetText("desc_piggyBank_step3"));

            return true;
        }

        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }

        /// <summary>
        /// ChoreScheme.Single. Town canvas input is blocked before the guide dialog is shown and
        /// unblocked only after WaitForClose returns.
        /// </summary>
        [Handler("./GuideButton", ChoreScheme.Single)]
        IEnumerator Handler_GuideButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            TownCanvasController.SetBlockStatus(true);
            var dialog = ImagePrefabDialog.Show("UI/PiggyBankDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);

            var text = dialog.Tr.FindChildByPath<Text>("GuideText/Text");

            // The guide text is a format string filled with min as argument 0 and max as argument
            // 1.
            text.SetText(string.Format(I18N.GetText("desc_piggybank_4"), MinValue, MaxValue));
            yield return DialogEx.WaitForClose(dialog);

            TownCanvasController.SetBlockStatus(false);
        }

        [Handler("./NoticeKRButton")]
        void Handler_NoticeKRButton(InputAssistant.Clicked msg)
        {
            // Opens a fixed terms page in the system browser; the dialog stays open.
            Application.OpenURL("https://m.cyletix.com/terms/60");
        }

        public static BuyPiggyBankDialog Show(int minValue, int maxValue, int curValue, string productId, string price, bool showProgressBar, DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new BuyPiggyBankDialog
            {
                MinValue = minValue,
                MaxValue = maxValue,
                CurValue = curValue,
                ProductId = productId,
                Price = price,
                ShowProgressBar = showProgressBar,
                Options = options,
            };

            DialogModule.Show(dialog);

            return dialog;
        }

        /// <summary>
        /// The fill is set before the base animation plays. Example: cur 50, max 200, min 100 calls
        /// PiggyBarEase(0.25, 0.5).
        /// </summary>
        protected override IEnumerator InAnimation()
        {
            Tr.SetActive(true);

            fill.fillAmount = PiggyBankModule.PiggyBarEase((float)CurValue / (float)MaxValue, (float)MinValue / (float)MaxValue);

            yield return base.InAnimation();
        }

        /// <summary>
        /// TimerChore ends through yield break when UpdateTime returns false. The timer object
        /// stays active, showing empty text.
        /// </summary>
        IEnumerator TimerChore()
        {
            timerTr.SetActive(true);

            while (true)
            {
                if(false == UpdateTime())
                    yield break;

                yield return WaitFor.GameSeconds(1.0f);
            }
        }

        /// <summary>
        /// UpdateTime returns false and clears the label when the module's text is null or empty.
        /// Otherwise it shows the text and returns true.
        /// </summary>
        bool UpdateTime()
        {
            var text = piggyBankModule.GetRemainTimeText();

            if (false == text.IsNullOrEmpty())
            {
                timerText.SetText(text);
                return true;
            }
            else
            {
                timerText.SetText(string.Empty);
                return false;
            }
        }
    }
}
