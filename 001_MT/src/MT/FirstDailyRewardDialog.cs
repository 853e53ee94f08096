/*
 * Shows the first-attendance reward dialog. Show lays out tiles D1 to D8 from FirstDailyReward: it
 * marks the last rewarded day as today, picks a costume or coin reward, and styles earlier days as
 * claimed. It then zooms in and fills today's check mark. The OK button or a background click runs
 * ConfirmChore. That chore flies today's active rewards, zooms out, hides the canvas, may open a
 * costume reward dialog, and then dispatches Closed. Input is blocked during both animations, and
 * a looping scale on today's tile runs in animChore.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class FirstDailyRewardDialog : ResettableEntity
	{
		[SceneObject("UIRoot/CustomDialogCanvas")] RectTransform canvasTr;
		[SceneObject("UIRoot/CustomDialogCanvas/Background")] CanvasGroup backgroundCg;
		[Prefab("UI/AttendanceEventDialog", "UIRoot/CustomDialogCanvas", "FirstDailyRewardDialog")] RectTransform dialogTr;

		[Prefab("UI/AttendanceEventDialog", ChildPath = "CloseButton")] RectTransform closeButtonTr;
		[Prefab("UI/AttendanceEventDialog", ChildPath = "NewRewards")] RectTransform rewardsTr;

		[Prefab("UI/AttendanceEventDialog", ChildPath = "GuideText/Text")] Text guideText;

		[Injection] FirstDailyReward firstDailyReward;
		[Injection] LimitedCostumeModule limitedCostumeModule;

		Chore animChore;

		protected override bool OnSetup()
		{
			// Setup hides the dialog and switches the frame to the new-rewards layout. Handlers
			// are registered on the dialog transform, so the path-based handlers resolve against
			// it.
			dialogTr.SetActive(false);
			dialogTr.FindChildByPath("Frame/DailyRewards").SetActive(false);
			dialogTr.FindChildByPath("Frame/NewRewards").SetActive(true);

			DispatcherNodeComponent.Register(dialogTr, this);
			return true;
		}

		protected override void OnCleanup()
		{
			DispatcherNodeComponent.Unregister(dialogTr, this);
		}

		[Handler("./OkButton")]
		IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
		{
			yield return ConfirmChore();
		}

		[Handler("CustomDialogCanvas/Background")]
		IEnumerator Handler_BackgroundClicked(InputAssistant.PointerClicked msg)
		{
			yield return ConfirmChore();
		}

		[Handler(Local = true)]
		IEnumerator Handler_RewardItems(InputAssistant.PointerClicked msg)
		{
			var localPath = msg.Filter as string;
			// Only clicks under NewRewards children whose path begins with D are handled; other
			// clicks are ignored.
			if (localPath.IsNullOrEmpty() || !localPath.StartsWith("./NewRewards/D")) { yield break; }

			// The day comes from sibling order, so the tiles must be the first children, in order.
			// For example, the third child is day 3.
			var day = msg.GameObject.transform.GetSiblingIndex() + 1;
			// Only future days show a hint. If the last day is 2 and day 5 is clicked, the format
			// gets 8 and 3.
			if (day > firstDailyReward.LastRewardDayNumber)
			{
				BasicDialog.Wait(string.Format(I18N.GetText("desc_dailyBonusItemDesc"), FirstDailyReward.REWARD_DAY_NUMBER_MAX, day - firstDailyReward.LastRewardDayNumber), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
			}
		}

		[Handler(Local = true)]
		void Handler_Clicked(InputAssistant.Clicked msg)
		{
			HapticModule.TriggerHaptic(HapticType.UI);
		}

		IEnumerator ConfirmChore()
		{
			InputBlockModule.Block();
			Chore itemFlyChore = null;

			var itemFlyDataList = new List<TownUtility.ItemFlyData>();
			// Only the rewards on the last rewarded day's tile fly. Inactive children and names
			// with no fly type are skipped.
			var dayTr = GetDayTr(firstDailyReward.LastRewardDayNumber);
			if (dayTr != null)
			{
				var rewardsTr = dayTr.FindChildByName("Reward");
				for (int i = 0; i < rewardsTr.childCount; ++i)
				{
					var rewardTr = rewardsTr.GetChild(i);
					if (!rewardTr.GetActiveSelf()) { continue; }

					// The name is mapped twice: the default call filters out invalid names, and
					// the call with false gives the stored type.
					var type = TownUtility.GetItemFlyTypeFromName(rewardTr.name);
					if (type == TownUtility.ItemFlyType.Invalid) { continue; }

					itemFlyDataList.Add(new TownUtility.ItemFlyData
					{
						Type = TownUtility.GetItemFlyTypeFromName(rewardTr.name, false),
						Tr = rewardTr,
						CanvasTr = canvasTr,
					});
				}
			}
			// The flight starts before the zoom-out, so both run together.
			if (0 < itemFlyDataList.Count) { itemFlyChore = Chore.Execute(TownUtility.ItemFlyChore(itemFlyDataList)); }

			SoundModule.PlaySound("PopupClose", 1f, 0.2f);
			yield return Chore.Execute(DialogAnimation.ZoomOut(dialogTr, backgroundCg, true));

			backgroundCg.alpha = 0f;
			dialogTr.SetActive(false);
			Smart.Cleanup(ref animChore);

			// The canvas stays active until the flight ends, since each fly entry refers to it.
			if (itemFlyChore != null && itemFlyChore.IsExecuting)
			{
				yield return WaitFor.Chore(itemFlyChore);
			}

			canvasTr.SetActive(false);
			Smart.Cleanup(ref animChore);
			InputBlockModule.Allow();

			// The costume dialog opens only when the last day is beyond the past maximum. With a
			// past maximum of 4 and a last day of 4, day 4's costume is not shown again.
			if (firstDailyReward.RewardDayNumberInPast < firstDailyReward.LastRewardDayNumber)
			{
				var costumeItem = firstDailyReward.GetRewardCostume(firstDailyReward.LastRewardDayNumber);
				if (costumeItem.ItemType != CostumeItemType.Unknown)
				{
					yield return limitedCostumeModule.CostumeRewardDialogChore(costumeItem);
				}
			}
			// Closed is dispatched last, after any costume dialog has finished.
			yield return Exitable.Dispatch(new Closed());
		}

		public IEnumerator Show()
		{
			canvasTr.SetActive(true);
			dialogTr.SetActive(true);
			closeButtonTr.SetActive(false);

			TextExForLocalize.SetText(guideText, string.Format(I18N.GetText("desc_dailyBonusDesc"), FirstDailyReward.REWARD_DAY_NUMBER_MAX));

			for (int day = 1; day < FirstDailyReward.REWARD_DAY_NUMBER_MAX + 1; ++day)
			{
				var isToday = firstDailyReward.LastRewardDayNumber == day;

				var dayTr = GetDayTr(day);
				dayTr.FindChildByName<RectTransform>("Day").SetActive(!isToday);
				dayTr.FindChildByName<RectTransform>("Today").SetActive(isToday);
				dayTr.FindChildByName<RectTransform>("Check").SetActive(false);

				var costumeItem = firstDailyReward.GetRewardCostume(day);
				if (costumeItem.ItemType != CostumeItemType.Unknown)
				{
					UpdateCostumeReward(day, dayTr, costumeItem);
				}

				// Days before today count as claimed: their effects and image selectors are
				// enabled and the day outline is turned off. With a last day of 5, day 3 is
				// claimed, but day 5 and later days are not.
				var isCached = day < firstDailyReward.LastRewardDayNumber;
				var uiEffects = dayTr.GetComponentsInChildren<UIEffect>();
				foreach (var uiEffect in uiEffects)
				{
					uiEffect.enabled = isCached;
				}
				var imageSelectors = dayTr.GetComponentsInChildren<ImageSelector>();
				foreach (var imageSelector in imageSelectors)
				{
					imageSelector.enabled = isCached;
				}
				dayTr.FindChildByPath<Outline>("Day/Text").enabled = !isCached;

				// Only today's tile starts the scale loop, which is stopped in ConfirmChore.
				if (isToday) { animChore = Chore.Execute(AnimChore(dayTr)); }
			}

			InputBlockModule.Block();
			SoundModule.PlaySound("PopupOpen", 1f, 0f);
			yield return Chore.Execute(DialogAnimation.ZoomIn(dialogTr, backgroundCg, true));

			// Clamping keeps an out-of-range day on a real tile: 0 maps to D1 and 9 maps to D8.
			var todayTr = GetDayTr(Mathf.Clamp(firstDailyReward.LastRewardDayNumber, 1, FirstDailyReward.REWARD_DAY_NUMBER_MAX));
			var checkImage = todayTr.FindChildByName<Image>("Check");
			checkImage.SetActive(true);
			checkImage.type = Image.Type.Filled;
			checkImage.fillMethod = Image.FillMethod.Horizontal;
			SoundModule.PlaySound("MufflerWork", 1f, 0f);

			// The check mark fills horizontally over 0.3 seconds, then returns to a simple image.
			var tracker = TimeTracker.Create(0.3f);
			while (!tracker.IsIntervalOver)
			{
				var rate = Easing.CubicOutIn(tracker.IntervalRate01);
				checkImage.fillAmount = rate;
				yield return WaitFor.Update();
			}
			checkImage.type = Image.Type.Simple;

			InputBlockModule.Allow();
		}

		void UpdateCostumeReward(int day, RectTransform tr, CostumeItem costumeItem)
		{
			// A costume shows only on days beyond the past maximum, and earned costume days show
			// coins. With a past maximum of 4, days 2 and 4 show coins and day 8 shows the
			// costume.
			if (firstDailyReward.RewardDayNumberInPast < day)
			{
				tr.FindChildByPath<RectTransform>("Reward/Costume").SetActive(true);
				tr.FindChildByPath<RectTransform>("Reward/CoinReward").SetActive(false);

				Chore.Execute(SetCostumeChore(tr.FindChildByPath<Image>("Reward/Costume"), costumeItem));
			}
			else
			{
				tr.FindChildByPath<RectTransform>("Reward/Costume").SetActive(false);
				tr.FindChildByPath<RectTransform>("Reward/CoinReward").SetActive(true);
			}
		}

		RectTransform GetDayTr(int day)
		{
			return rewardsTr.FindChildByName<RectTransform>("D" + day);
		}

		IEnumerator SetCostumeChore(Image image, CostumeItem costumeItem)
		{
			image.SetActive(false);
			var req = new CostumeThumbnailModule.ThumbnailRequest
			{
				Item = costumeItem,
			};
			yield return WaitFor.Reply(req);

			// The image may be destroyed while the thumbnail reply is pending, so it is checked
			// before use.
			if (req.Success && image != null)
			{
				image.sprite = req.Sprite;
				image.SetActive(true);
			}
		}

		IEnumerator AnimChore(RectTransform tr)
		{
			var startTime = Time.time;
			// Loops while the entity is initialized. PingPong gives a 2-second cycle, and
			// LerpUnclamped lets BackOut push the scale a little past 1.1.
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

		public class Closed : MessageBase { }
	}
}
