/*
 * Shows a seven-day daily reward dialog. Show lays out each day slot from the reward model's last
 * reward day and table, zooms the dialog in and animates the check mark filling on that day's
 * slot, while a looping scale pulse runs on today's slot. Confirming, through the OK button or the
 * background, sends the visible reward items of today's slot flying, zooms the dialog out, waits
 * for the flight to end, hides the canvas and dispatches a closed message. Input is blocked during
 * each of these animations and allowed again after it.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using static Melvezo.InputAssistant;
using MT.Model;
using MT.Common;

namespace MT
{
    public class BasicDailyRewardDialog : ResettableEntity
    {
        public class Closed : MessageBase { }

        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        CanvasGroup backgroundCg;
        [Prefab("UI/AttendanceEventDialog", "UIRoot/CustomDialogCanvas", "BasicDailyRewardDialog")]
        RectTransform dialogTr;
        [Prefab("UI/AttendanceEventDialog", ChildPath = "CloseButton")]
        RectTransform closeButtonTr;
        [Prefab("UI/AttendanceEventDialog", ChildPath = "DailyRewards")]
        RectTransform rewardsTr;
        [Prefab("UI/AttendanceEventDialog", ChildPath = "GuideText/Text")]
        Text guideText;
        [Injection]
        BasicDailyReward basicDailyReward;

        /// <summary>
        /// Pulse on today's slot, started in Show; AnimChore also ends by itself once IsInitialized
        /// becomes false.
        /// </summary>
        Chore animChore;

        /// <summary>
        /// Leaves the dialog hidden with the daily rewards frame on and the new rewards frame off,
        /// and registers this entity with the dialog object; OnCleanup reverses the registration.
        /// </summary>
        protected override bool OnSetup()
        {
            dialogTr.SetActive(false);
            dialogTr.FindChildByPath("Frame/DailyRewards").SetActive(true);
            dialogTr.FindChildByPath("Frame/NewRewards").SetActive(false);
            dialogTr.Register(this);
            return true;
        }

        protected override void OnCleanup()
        {
            dialogTr.Unregister(this);
        }

        [Handler("./OkButton")]
        IEnumerator Handler_OkButton(Clicked msg)
        {
            yield return ConfirmChore();
        }

        [Handler("CustomDialogCanvas/Background")]
        IEnumerator Handler_BackgroundClicked(PointerClicked msg)
        {
            yield return ConfirmChore();
        }

        /// <summary>
        /// Only filter paths that start with ./DailyRewards/D count. The day number is the slot's
        /// sibling index plus one, so the slots must sit in D1..D7 order under their parent. For
        /// example, tapping the fifth slot when the last reward day is 3 gives day 5 and 2 days to
        /// go.
        /// </summary>
        [Handler(Local = true)]
        IEnumerator Handler_RewardItems(PointerClicked msg)
        {
            var strPath = msg.Filter as string;
            if (strPath.IsNullOrEmpty() || !strPath.StartsWith("./DailyRewards/D"))
                yield break;

            var day = msg.GameObject.transform.GetSiblingIndex() + 1;
            if (day > basicDailyReward.LastRewardDayNumber)
            {
                // Fills the text with 7 and the number of days still to go.
                var message = string.Format(I18N.GetText("desc_dailyBonusItemDesc"), 7, day - basicDailyReward.LastRewardDayNumber);
                var title = I18N.GetText("btn_ok");
                BasicDialog.Wait(message, title, DialogOptions.AutoClose);
            }                
        }

        [Handler(Local = true)]
        void Handler_Clicked(Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);
        }

        /// <summary>
        /// Builds flight data from today's slot, using only the reward group of the active table,
        /// and skips inactive children and names that map to no fly type.
        /// </summary>
        IEnumerator ConfirmChore()
        {
            InputBlockModule.Block();

            Chore itemFlyChore = null;

            var itemFlyDataList = new List<TownUtility.ItemFlyData>();
            var dayTr = GetDayTr(basicDailyReward.LastRewardDayNumber);
            if (dayTr != null)
            {
                var tableTr = dayTr.FindChildByName("Reward").FindChildByName(basicDailyReward.Table.ToString());
                for (int i = 0; i < tableTr.childCount; ++i)
                {
                    var childTr = tableTr.GetChild(i);
                    if (childTr.GetActiveSelf() == false)
                        continue;

                    var itemType = TownUtility.GetItemFlyTypeFromName(childTr.name, true);
                    if (itemType == TownUtility.ItemFlyType.Invalid)
                        continue;

                    itemFlyDataList.Add(new TownUtility.ItemFlyData
                    {
                        Type = itemType,
                        Tr = childTr,
                        CanvasTr = canvasTr,
                    });
                }
            }

            // The flight starts before the zoom-out and runs alongside it; it is waited for only
            // after the dialog has been hidden.
            if (0 < itemFlyDataList.Count)
                itemFlyChore = Chore.Execute(TownUtility.ItemFlyChore(itemFlyDataList));

            SoundModule.PlaySound("PopupClose", 1f, 0.2f);

            yield return Chore.Execute(DialogAnimation.ZoomOut(dialogTr, backgroundCg, true));

            backgroundCg.alpha = 0f;

            dialogTr.SetActive(false);

            Smart.Cleanup(ref animChore);

            if (itemFlyChore != null && itemFlyChore.IsExecuting)
                yield return WaitFor.Chore(itemFlyChore);

            canvasTr.SetActive(false);

            Smart.Cleanup(ref animChore);

            InputBlockModule.Allow();

            yield return Exitable.Dispatch(new FirstDailyRewardDialog.Closed());
        }

        /// <summary>
        /// For each of the seven slots: the Today label shows only on the last reward day; Cover
        /// hides days two or more ahead, but only from day 3 on; only the active table's reward
        /// group shows; effects are enabled only for claimed days. With a last reward day of 3,
        /// days 1 and 2 are claimed, day 3 is today, day 4 is uncovered and days 5 to 7 are
        /// covered.
        /// </summary>
        public IEnumerator Show()
        {
            canvasTr.SetActive(true);

            dialogTr.SetActive(true);

            closeButtonTr.SetActive(false);

            guideText.SetText(string.Format(I18N.GetText("desc_dailyBonusDesc"), 7));

            for (var i = 1; i <= 7; ++i)
            {
                var isToday = basicDailyReward.LastRewardDayNumber == i;

                var dayTr = GetDayTr(i);
                dayTr.FindChildByName<RectTransform>("Day").SetActive(!isToday);
                dayTr.FindChildByName<RectTransform>("Today").SetActive(isToday);
                dayTr.FindChildByName<RectTransform>("Check").SetActive(false);

                if (2 < i)
                    dayTr.FindChildByName<RectTransform>("Cover").SetActive(basicDailyReward.LastRewardDayNumber + 1 < i);

                dayTr.FindChildByPath<RectTransform>("Reward/A").SetActive(basicDailyReward.Table == BasicDailyRewardTable.A);
                dayTr.FindChildByPath<RectTransform>("Reward/B").SetActive(basicDailyReward.Table == BasicDailyRewardTable.B);
                dayTr.FindChildByPath<RectTransform>("Reward/C").SetActive(basicDailyReward.Table == BasicDailyRewardTable.C);

                // Days before the last reward day count as claimed: their UIEffect and
                // ImageSelector components are enabled and the day text outline is turned off.
                var isGot = i < basicDailyReward.LastRewardDayNumber;

                var uiEffects = dayTr.GetComponentsInChildren<UIEffect>();
                foreach (var effect in uiEffects)
                    effect.enabled = isGot;

                var imageSelectors = dayTr.GetComponentsInChildren<ImageSelector>();
                foreach (var selector in imageSelectors)
                    selector.enabled = isGot;

                dayTr.FindChildByPath<Outline>("Day/Text").enabled = !isGot;
                
                if (isToday)
                    animChore = Chore.Execute(AnimChore(dayTr));
            }

            InputBlockModule.Block();

            SoundModule.PlaySound("PopupOpen");

            yield return Chore.Execute(DialogAnimation.ZoomIn(dialogTr, backgroundCg, true));

            // The check fill plays on the last reward day's slot, clamped so that it is at least
            // day 1.
            var dayTr_ = GetDayTr(Mathf.Clamp(basicDailyReward.LastRewardDayNumber, 1, 8));

            var checkImage = dayTr_.FindChildByName<Image>("Check");
            checkImage.SetActive(true);
            checkImage.type = Image.Type.Filled;
            checkImage.fillMethod = Image.FillMethod.Horizontal;

            SoundModule.PlaySound("MufflerWork");

            // Fills the check left to right over 0.3 s of frame time, then switches the image back
            // to Simple.
            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.CubicOutIn(tracker.IntervalRate01);
                checkImage.fillAmount = t;
                yield return WaitFor.Update();
            }
            checkImage.type = Image.Type.Simple;

            InputBlockModule.Allow();
        }

        RectTransform GetDayTr(int day)
        {
            return rewardsTr.FindChildByName<RectTransform>("D" + day);
        }

        /// <summary>
        /// Pulses the scale between 1 and 1.1. PingPong gives a 0-1-0 triangle every 2 s, which is
        /// eased by CubicIn and then BackOut, and LerpUnclamped lets BackOut's overshoot carry the
        /// scale slightly past 1.1.
        /// </summary>
        IEnumerator AnimChore(RectTransform tr)
        {
            var startTime = Time.time;
            while (IsInitialized)
            {
                var t = Time.time - startTime;
                t = Mathf.PingPong(t, 1f);
                t = Easing.CubicIn(t);
                t = Easing.BackOut(t);
                tr.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.1f, 1.1f, 1f), t);

                yield return WaitFor.Update();
            }
        }
    }
}
