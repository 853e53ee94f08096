/*
 * Lists friends for sending or requesting hearts, depending on the Order passed to Show together
 * with a screen anchor. OnSetup picks localized texts for that order, moves the dialog to the
 * anchor, and fills the list through SetupDialog, which also computes AnyFriends and AnyEnable.
 * The check-box and select-all handlers keep the select-all image matching the list state. Confirm
 * transfers the checked friend ids, plays a heart effect at the confirm button and closes with Ok.
 * Downloaded profile images are routed into the matching list rows.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

using Melvezo;
using static Melvezo.ToyModule;

namespace MT {
	public class HeartTransferDialog : Dialog {
		[Injection]
		private HeartTransfer heartTransfer = null;
		[Injection]
		private MailModule mailModule = null;
		[SceneObject("UIRoot/DialogCanvas")]
		private Canvas dialogCanvas = null;

		private Text titleText = null;

		private Text guideText = null;

		private Text confirmText = null;

		private ListViewHeartTransfer heartTransferList = null;

		private RectTransform selectAllButton = null;

		private Image selectAllImage = null;

		/// <summary>
		/// Set by Show and applied to the dialog's local position in OnSetup.
		/// </summary>
		private Vector3 anchorPos = Vector3.zero;

		private Text noFriendsText = null;

		private RectTransform confirmButton = null;

		public override string PrefabName {
			get {
				return "UI/HeartTransferDialog";
			}
		}

		public HeartTransfer.Order Order { get; protected set; }

		public int LastConfirmedCount { get; protected set; }

		public bool AnyEnable { get;protected set; }

		public bool AnyFriends { get; protected set; }

		protected override bool OnSetup(RectTransform parentTr) {
			base.OnSetup(parentTr);

			titleText = Tr.FindChildByPath<Text>("Title/TitleFrame/TitleText");
			guideText = Tr.FindChildByPath<Text>("Guide/Text");
			confirmText = Tr.FindChildByPath<Text>("ConfirmButton/Text");
			heartTransferList = Tr.FindChildByPath<ListViewHeartTransfer>("FriendsList");
			selectAllButton = Tr.FindChildByPath<RectTransform>("SelectAllButton");
			selectAllImage = Tr.FindChildByPath<Image>("Check/Image");
			noFriendsText = Tr.FindChildByPath<Text>("NoFriendsText");
			confirmButton = Tr.FindChildByPath<RectTransform>("ConfirmButton");

			// For any other Order value the texts keep whatever the prefab holds.
			if (Order == HeartTransfer.Order.Send) {
				titleText.SetLocalizedText("desc_heartSendTitle");
				guideText.SetLocalizedText("desc_heartSend");
				confirmText.SetLocalizedText("btn_sendHeart");
				noFriendsText.SetLocalizedText("dialog_AddFacebookFriendToSend");
			} else if (Order == HeartTransfer.Order.Request) {
				titleText.SetLocalizedText("desc_heartRequstTitle");
				guideText.SetLocalizedText("desc_heartRequst");
				confirmText.SetLocalizedText("btn_requestHeart");
				noFriendsText.SetLocalizedText("dialog_AddFacebookFriendToRequest");
			}

			Tr.localPosition = anchorPos;
			SetupDialog();

			return true;
		}

		protected override void OnCleanup() {
			base.OnCleanup();
			heartTransferList.Clear();
		}

		[Handler("./ConfirmButton")]
		private IEnumerator Handler_ConfirmButton(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			List<long> idList = heartTransferList.GetCheckedIdList();
			// Confirm does nothing when there are no friends, or when some friend can receive but
			// none is checked. With friends but none eligible, it continues with an empty list: it
			// skips Transfer, still plays the effect and closes with Ok.
			if (!AnyFriends || (AnyEnable && idList.Count == 0)) { yield break; }

			// Stored before the transfer so the caller can read how many friends were chosen,
			// including 0.
			LastConfirmedCount = idList.Count;
			if (idList.Count > 0) {
				yield return heartTransfer.Transfer(Order, idList);
			}

			// The effect is spawned at the origin under the dialog canvas, then moved onto the
			// confirm button and sorted one above the canvas so it draws in front.
			FXPlayer fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_heart_get_01", Vector3.zero, 1.0f, "UIRoot/DialogCanvas");
			fx.Fx.transform.position = confirmButton.position;
			fx.SetSortingOrder(dialogCanvas.sortingOrder + 1);

			Confirm(DialogConfirmType.Ok);
		}

		[Handler("./SelectAllButton")]
		private void Handler_SelectAllButton(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			// Toggles as a group: if anything is unchecked everything gets checked, otherwise
			// everything gets unchecked. The image shows the new state.
			bool select = heartTransferList.AnyNonChecked();
			heartTransferList.CheckAll(select);
			selectAllImage.SetActive(select);
		}

		[Handler("./CloseButton")]
		private void Handler_CloseButton(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			Cancel(DialogCancelType.Cancel);
		}

		[Handler("DialogCanvas/CheckButton")]
		private void Handler_Check(InputAssistant.Clicked msg) {
			SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
			// The clicked check button's parent holds the FriendComponent for that row.
			FriendComponent friendComponent = msg.GameObject.transform.parent.GetComponent<FriendComponent>();
			friendComponent.ToggleChecked();

			selectAllImage.SetActive(!heartTransferList.AnyNonChecked());
		}

		[Handler]
		private void Handler(SnsImageDownloader.ImageDownloaded msg) {
			// Maps the SNS id of the downloaded image to a friend and updates that friend's row,
			// keyed by the Npsn string.
			FacebookUserInfo userInfo = mailModule.FindToyFriendByFacebookId(msg.Info.SnsId);
			if (userInfo != null) {
				heartTransferList.UpdateImage(userInfo.Npsn.ToString(), msg.Texture);
			}
		}

		public static HeartTransferDialog Show(HeartTransfer.Order e, Vector3 pos, DialogOptions options = DialogOptions.AutoClose) {
			HeartTransferDialog dialog = new HeartTransferDialog() { Order = e, Options = options, anchorPos = pos };
			DialogModule.Show(dialog);
			return dialog;
		}

		private void SetupDialog() {
			List<ListViewHeartTransferDescription> friendList = heartTransfer.CollectFriendList(Order);

			noFriendsText.SetActive(friendList.Count == 0);
			heartTransferList.DataSource.Clear();

			// Recomputed from scratch on every setup.
			AnyEnable = false;
			AnyFriends = false;

			foreach (ListViewHeartTransferDescription description in friendList) {
				AnyFriends = true;
				// Once one eligible friend is found, later descriptions skip the inner scan but
				// are still added to the list.
				if (!AnyEnable) {
					foreach (HeartTransferFriendSlot friend in description.Friends) {
						// A friend is eligible when the charge remaining since their last transfer
						// time is 0.
						if (HeartTransfer.GetChargeRemainTime(friend.LastTransferTime) == 0) {
							AnyEnable = true;
							break;
						}
					}
				}
				heartTransferList.DataSource.Add(description);
			}

			// Select-all is shown only when at least one friend is eligible.
			this.selectAllButton.SetActive(AnyEnable);
		}
	}
}
