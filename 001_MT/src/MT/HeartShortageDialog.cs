/*
 * Offers a gold purchase when hearts run out, showing the price given to Show, a heart count of 0
 * and the charge timer. SetupDialog snapshots Heart.CurrentState. Each Heart.StateUpdated message
 * then either refreshes the timer or, if the count or infinite status changed, closes the dialog.
 * Order tells the caller how the dialog ended: Request from the request button and None otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

using Melvezo;
using MT.Common;

namespace MT {
	public class HeartShortageDialog : Dialog {
		protected RectTransform OkButton = null;

		protected RectTransform HeartImage = null;

		protected Text GoldPriceText = null;

		protected Text HeartCountText = null;

		protected Text TimerText = null;



		/// <summary>
		/// Snapshot compared against live heart state to detect changes while the dialog is open.
		/// </summary>
		private Heart.State heartState = default;

		public override string PrefabName {
			get {
				return "UI/HeartShortageDialog";
			}
		}

		public int GoldPrice { get; protected set; }

		public HeartTransfer.Order Order { get; protected set; }

		protected override bool OnSetup(RectTransform parentTr) {
			base.OnSetup(parentTr);

			// Reset so a confirm or an outside-touch cancel reports None unless the request button
			// sets Request.
			Order = HeartTransfer.Order.None;

			OkButton = Tr.FindChildByPath<RectTransform>("OkButton");
			HeartImage = Tr.FindChildByPath<RectTransform>("Content/Heart/Image");
			GoldPriceText = Tr.FindChildByPath<Text>("OkButton/GoldValueText");
			HeartCountText = Tr.FindChildByPath<Text>("Content/Heart/HeartCount");
			TimerText = Tr.FindChildByPath<Text>("Content/TimeText");

			SetupDialog();

			return true;
		}

		[Handler("./OkButton")]
		private void Handler_OkButton(InputAssistant.Clicked msg) {
			// Only the sound differs: PayCoin plays when the synced coin count is at least 900,
			// otherwise ButtonClick. The dialog confirms with Ok either way.
			if (900 <= SyncResources.Coin) {
				SoundModule.PlaySound("PayCoin", 1.0f, 0.0f);
			}
			else {
				SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			}
			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./RequestButton")]
		private void Handler_RequestButton(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			Order = HeartTransfer.Order.Request;
			Cancel(DialogCancelType.Cancel);
		}

		[Handler("./CloseButton")]
		private void Handler_CancelButton(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			Order = HeartTransfer.Order.None;
			Cancel(DialogCancelType.Cancel);
		}

		[Handler]
		private void Handler(Heart.StateUpdated msg) {
			// Any change to the heart count or infinite status closes the dialog. Other updates
			// only refresh the timer text.
			if (Heart.CurrentState.Count != heartState.Count || Heart.CurrentState.InfiniteStatus != heartState.InfiniteStatus) {
				Order = HeartTransfer.Order.None;
				Cancel(DialogCancelType.Cancel);
			} else {
				SetupTimerText();
			}
		}

		public static HeartShortageDialog Show(int goldPrice, DialogOptions options = (DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)) {
			// GoldPrice is assigned before DialogModule.Show so SetupDialog can display it.
			HeartShortageDialog dialog = new HeartShortageDialog() { GoldPrice = goldPrice, Options = options };
			DialogModule.Show(dialog);
			return dialog;
		}

		private void SetupDialog() {
			heartState = Heart.CurrentState;

			HeartImage.SetActive(true);

			GoldPriceText.SetText(GoldPrice.ToString());
			OkButton.SetActive(true);

			HeartCountText.SetText("0");
			HeartCountText.gameObject.SetActive(true);

			SetupTimerText();
		}

		private void SetupTimerText() {
			TimerText.text = Heart.GetChargeRemainTimeString();
		}
	}
}
