/*
 * Shows a piggy bank result: a fill bar with a minimum marker and a maximum, the coin total, and
 * the coins being added. It also shows one of three stage panels: below the minimum, between
 * minimum and maximum, or full. OnSetup places the texts, the marker and the starting stage.
 * InAnimation sets the bar to the current value and starts CoinChore. CoinChore counts the added
 * coins into the total, changes stage as the thresholds are crossed, and closes the dialog itself.
 */
using System.Collections;
using UnityEngine;
using Melvezo;
using UnityEngine.UI;

namespace MT
{
    public class PiggyBankResultDialog : Dialog
    {
        #region //data

        [Injection]
        private TailorClassEventModule tailorClassEventModule;

        private RectTransform step1;
        private RectTransform step2;
        private RectTransform step3;
        private RectTransform progress;
        private Text arrow1Text;
        private Text arrow2Text;
        private Text arrow3Text;
        private RectTransform arrow2;
        private Image fill;
        private Text coinNum;
        private Text addCoinNum;

        [Managed]
        Chore coinChore;
        [Managed]
        Chore tweenChore;

        #endregion

        #region //get set

        public override string PrefabName { get { return "UI/PiggyBankResultDialog"; } }

        /// <summary>
        /// MaxValue is a divisor in every bar fraction, so it must be non-zero.
        /// </summary>
        public int MinValue { get; protected set; }
        public int MaxValue { get; protected set; }
        public int CurValue { get; protected set; }
        public int AddValue { get; protected set; }

        #endregion

        #region //public override func

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            // 연결
            progress = Tr.FindChildByPath<RectTransform>("Progress");
            arrow1Text = Tr.FindChildByPath<Text>("Progress/Arrow1/Text");
            arrow2Text = Tr.FindChildByPath<Text>("Progress/Arrow2/Text");
            arrow3Text = Tr.FindChildByPath<Text>("Progress/Arrow3/Text");
            arrow2 = Tr.FindChildByPath<RectTransform>("Progress/Arrow2");
            fill = Tr.FindChildByPath<Image>("Progress/Fill Area/Fill");
            coinNum = Tr.FindChildByPath<Text>("Progress/CoinNum");
            addCoinNum = Tr.FindChildByPath<Text>("AddCoin/Text");
            step1 = Tr.FindChildByPath<RectTransform>("Step1");
            step2 = Tr.FindChildByPath<RectTransform>("Step2");
            step3 = Tr.FindChildByPath<RectTransform>("Step3");

            // 표시
            // left side
            arrow2Text.SetText("0");
            arrow2Text.SetText(MinValue.ToString("###,##0"));
            // right side
            arrow3Text.SetText(MaxValue.ToString("###,##0"));
            {
                // PiggyBarEase maps the minimum's share of the maximum to a bar fraction in 0..1.
                // Subtracting 0.5 turns that into an offset from the bar's centre. For example, a
                // result of 0.3 on a 400-wide bar puts the marker at x = -80.
                var position = PiggyBankModule.PiggyBarEase((float)MinValue / MaxValue, (float)MinValue / MaxValue) - 0.5f;
                arrow2.anchoredPosition = new Vector2(position * progress.rect.width, arrow2.anchoredPosition.y);
            }
            // coin
            coinNum.SetText(CurValue.ToString("###,##0"));
            addCoinNum.SetText(AddValue.ToString("###,##0"));

            // A CurValue above MaxValue activates none of the three panels, because step3 needs
            // exact equality.
            step1.SetActive(CurValue < MinValue);
            step2.SetActive(MinValue <= CurValue && CurValue < MaxValue);
            step3.SetActive(CurValue == MaxValue);

            return true;
        }

        #endregion
        #region //event

        #endregion
        #region //static func
        public static PiggyBankResultDialog Show(int minValue, int maxValue, int curValue, int addValue, DialogOptions options = DialogOptions.NoBackground)
        {
            var dialog = new PiggyBankResultDialog() { MinValue = minValue, MaxValue = maxValue, CurValue = curValue, AddValue = addValue, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion

        protected override IEnumerator InAnimation()
        {
            Tr.SetActive(true);
            Tr.localScale = Vector3.one;

            //코인 갯수 조정 및 애니메이션
            fill.fillAmount = PiggyBankModule.PiggyBarEase((float)(CurValue) / (float)MaxValue, (float)MinValue / (float)MaxValue);
            // Started here rather than in OnSetup so the count-up begins only when the dialog
            // animates in.
            coinChore = Chore.Execute(CoinChore);

            yield return WaitFor.GameSeconds(0.4f);
        }
        protected override IEnumerator OutAnimation()
        {
            yield return DialogAnimation.FoldOut(Tr);

            Tr.SetActive(false);
        }

        /// <summary>
        /// After a 1.2 s pause, spends 1.5 s moving the added coins into the total along a CubicOut
        /// curve. It then writes exact final values, waits, and closes. With AddValue 100 and t
        /// 0.5, curAddedCoin is 50: the add text shows 50 and the total shows CurValue+50, capped
        /// at MaxValue.
        /// </summary>
        IEnumerator CoinChore()
        {
            yield return WaitFor.GameSeconds(1.2f);

            if(0 < AddValue){
                var tracker = TimeTracker.Create(1.5f, ClockType.UnityFrameTime);
                var isFulled = false;

                SoundModule.PlaySound("Match3BonusGoldCount");
                // The stage checks are an if/else-if, so at most one stage change happens per
                // frame. A jump straight from below the minimum to the maximum shows step2 for one
                // frame before step3.
                while (!tracker.IsIntervalOver)
                {
                    var t = Easing.CubicOut(tracker.IntervalRate01);
                    var curAddedCoin = Mathf.CeilToInt(AddValue * t);
                    addCoinNum.SetText((AddValue - curAddedCoin).ToString("###,##0"));
                    
                    var curCoin = Mathf.Min(CurValue + curAddedCoin, MaxValue);
                    coinNum.SetText(curCoin.ToString("###,##0"));

                    fill.fillAmount = PiggyBankModule.PiggyBarEase((float)curCoin / MaxValue, (float)MinValue / MaxValue);

                    // ExpEffect
                    {
                        if (step1.GetActiveSelf() && MinValue <= curCoin)
                        {
                            step1.SetActive(false);
                            step2.SetActive(true);
                            Pop(step2);
                            SoundModule.PlaySound("Match3BonusGoldAppear");
                        }
                        else if (step2.GetActiveSelf() && curCoin == MaxValue)
                        {
                            isFulled = true;
                            step2.SetActive(false);
                            step3.SetActive(true);
                            Pop(step3);
                            SoundModule.PlaySound("Match3BonusGoldAppear");
                        }
                    }

                    yield return WaitFor.Update();
                }

                // The last frame in the loop may end with t below 1, so the final numbers and fill
                // are set exactly here.
                addCoinNum.SetText("0");
                coinNum.SetText((Mathf.Min(CurValue + AddValue, MaxValue)).ToString("###,##0"));
                fill.fillAmount = PiggyBankModule.PiggyBarEase((float)(Mathf.Min(CurValue + AddValue, MaxValue)) / (float)(MaxValue), (float)MinValue / (float)MaxValue);

                //말풍선이 이미 한번 정리되었을 때는 좀 빨리 다시 정리합니다.
                yield return WaitFor.GameSeconds(isFulled ? 0.8f : 0.5f);
            }
            else {
                // With nothing to add, the dialog just holds for 0.4 s while the tailor class
                // event is in progress, otherwise for 1 s, before closing.
                yield return WaitFor.GameSeconds(tailorClassEventModule.IsEventProceed ? 0.4f : 1f);
            }
            
            Close();
        }

        /// <summary>
        /// Plays a 0.4 s BackOut scale from 1.15 down to 1 on the newly shown stage panel.
        /// tweenChore keeps only the latest tween started.
        /// </summary>
        void Pop(RectTransform rt)
        {
            tweenChore = Chore.Execute(TweenAnimation.Play, new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                RectTr = rt,
                EasingFunc = Easing.BackOut,
                ScaleFrom = Vector3.one * 1.15f,
                ScaleTo = Vector3.one,
                Duration = 0.4f,
            });
        }
    }
}
