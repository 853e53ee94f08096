/*
 * Runs the town mailbox popup. The static ShowDialog disables the town menu and dispatches a show
 * request, possibly delayed. The request's handler rebuilds the list from the mail module, raises
 * the dialog canvas just below the menu and status canvases, and zooms the dialog in. Row buttons
 * go through shared confirm and delete coroutines. These wait for login, send take-mail requests,
 * animate rewards and remove rows. The button handlers share the isConfirming flag, and the close
 * paths check dialogTweenChore so that input is ignored while a zoom tween runs.
 */
using Melvezo;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MT.Common;
using MT.Protocol;
using MT.Model;

namespace MT
{
	/// <summary>
	/// Fields marked SceneObject, Prefab and Injection are used without null checks, starting with
	/// OnRegistered, so they must already be bound by then.
	/// </summary>
	public class MailBoxDialog : Melvezo.Module
	{
		/// <summary>
		/// ShowDialog dispatches this, optionally after a delay, and its handler opens the dialog.
		/// </summary>
		public class MailBoxShowRequested : MessageBase { }
		/// <summary>
		/// Handling this only refreshes whether the no-mail text is visible.
		/// </summary>
		public class ContentCountChanged : MessageBase { }

		public class Opened : MessageBase { }
		/// <summary>
		/// Dispatched as the last step of CloseDialogImpl, after the canvas, input block and
		/// sorting order are restored.
		/// </summary>
		public class Closed : MessageBase { }

		#region 멤버 변수
		// Coverage: External Pointers
		[SceneObject("UIRoot/CustomDialogCanvas")]
		private RectTransform canvasTr;
		/// <summary>
		/// Same object as canvasTr. OpenDialog changes its sortingOrder and CloseDialogImpl puts it
		/// back.
		/// </summary>
		[SceneObject("UIRoot/CustomDialogCanvas")]
		private Canvas canvas;
		[SceneObject("UIRoot/CustomDialogCanvas/Background")]
		private CanvasGroup backgroundCg;

		/// <summary>
		/// OpenDialog reads its sortingOrder. statusCanvasTr is the fly target for rewards that are
		/// not of the Item fly type.
		/// </summary>
		[SceneObject("UIRoot/PlayerStatusCanvas")]
		private Canvas statusCanvas;
		[SceneObject("UIRoot/PlayerStatusCanvas")]
		private RectTransform statusCanvasTr;

		/// <summary>
		/// OpenDialog reads its sortingOrder. townMenuCanvasTr is the fly target for rewards of the
		/// Item fly type.
		/// </summary>
		[SceneObject("UIRoot/TownMenuCanvas")]
		private Canvas townMenuCanvas;
		[SceneObject("UIRoot/TownMenuCanvas")]
		private RectTransform townMenuCanvasTr;

		// Coverage: This Script Prefab Pointers
		[Prefab("Town/MailBoxDialog", "UIRoot/CustomDialogCanvas", "MailBoxDialog")]
		private RectTransform mailBoxDialog;
		/// <summary>
		/// Reactivated on every open.
		/// </summary>
		[Prefab("Town/MailBoxDialog", ChildPath = "Frame")]
		private GameObject frame;
		/// <summary>
		/// The background-click and back-key close paths only work while this button is active.
		/// </summary>
		[Prefab("Town/MailBoxDialog", ChildPath = "Frame/CloseMailBoxDialog")]
		private GameObject closeMailBoxDialog;
		/// <summary>
		/// Its DataSource is cleared and refilled on every open, and rows are removed with
		/// animation after each mail operation.
		/// </summary>
		[Prefab("Town/MailBoxDialog", ChildPath = "MailList")]
		private ListViewMailbox mailList;
		/// <summary>
		/// Shown only when the list holds zero items.
		/// </summary>
		[Prefab("Town/MailBoxDialog", ChildPath = "MailList/NoMailText")]
		private Text noMailText;

		// Coverage: Injections
		[Injection]
		private HeartStatus heartStatus;
		[Injection]
		private CoinStatus coinStatus;
		[Injection]
		private StarStatus starStatus;
		[Injection]
		private MailModule mailModule;
		[Injection]
		private AdModule adModule;
		[Injection]
		private SnsImageDownloader snsImageDownloader;

		/// <summary>
		/// Heart rows from the last CollectMailList run, cleared at the start of each run.
		/// </summary>
		private List<ListViewMailboxDescription> takeMails = new List<ListViewMailboxDescription>();
		/// <summary>
		/// System and GM rows from the last CollectMailList run, also cleared at the start of each
		/// run.
		/// </summary>
		private List<ListViewMailboxDescription> systemMails = new List<ListViewMailboxDescription>();
		/// <summary>
		/// Saved in OpenDialog and restored in CloseDialogImpl.
		/// </summary>
		private int originalSortingOrder;

		// Coverage: Common Icons
		private Texture2D commonTexture = Resources.Load<Texture2D>("UI/Icons/facebook_anonymous");

		/// <summary>
		/// The most recent zoom tween. The close handlers return early while it is executing, so a
		/// close cannot start during an open or another close.
		/// </summary>
		private Chore dialogTweenChore;

		/// <summary>
		/// Set during opening, closing and each mail operation, and the row button handlers refuse
		/// input while it is true. CloseDialogImpl leaves it true; the next ShowDialogImpl clears
		/// it once the open tween finishes.
		/// </summary>
		private bool isConfirming;
		#endregion

		#region override 함수
		public MailBoxDialog() { }

		public override void OnRegistered()
		{
			// The dialog starts hidden, and only the show-request handler reactivates it.
			mailBoxDialog.SetActive(false);
		}

		public override void OnUnregistering()
		{
		}
		#endregion

		#region 이벤트 핸들러

		[Handler("CustomDialogCanvas/MailBoxDialog/CloseMailBoxDialog", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_CloseMailBoxDialog(Melvezo.InputAssistant.Clicked msg)
		{
			// The click is ignored while a zoom tween is running.
			if (null != dialogTweenChore && dialogTweenChore.IsExecuting)
				yield break;

			SoundModule.PlaySound("ButtonClick");
			yield return CloseDialogImpl(true);
		}

		[Handler("CustomDialogCanvas/Background", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_Background(Melvezo.InputAssistant.PointerClicked msg)
		{
			// Both the dialog root and its close button must be active. Hiding the close button
			// therefore also disables closing by background click.
			if (false == mailBoxDialog.GetActiveSelf()) yield break;
			if (false == closeMailBoxDialog.transform.GetActiveSelf()) yield break;

			if (null != dialogTweenChore && dialogTweenChore.IsExecuting)
				yield break;

			yield return CloseDialogImpl(true);
		}

		[Handler(Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler(BackKeyModule.CloseCostumDialogCall call)
		{
			// The back-key path uses the same gates as the background click.
			if (false == mailBoxDialog.GetActiveSelf()) yield break;
			if (false == closeMailBoxDialog.transform.GetActiveSelf()) yield break;

			if (null != dialogTweenChore && dialogTweenChore.IsExecuting)
				yield break;

			yield return CloseDialogImpl(true);
		}

		[Handler(Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler(MailBoxShowRequested msg)
		{
			// The town menu is re-enabled only after the open tween completes, undoing the disable
			// that ShowDialog issued before the request.
			yield return ShowDialogImpl();
			new TownMenu.SetEnableCall() { Tag = "MailBoxDialog", EnableStatus = MenuType.All }.Dispatch();
		}

		[Handler("CustomDialogCanvas/MailBoxDialog/Confirm", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_Confirm(Melvezo.InputAssistant.Clicked msg)
		{
			// Guard against a second mail operation starting before the current one finishes.
			if (isConfirming)
			{
				yield break;
			}

			isConfirming = true;

			// The clicked button stays disabled for the whole operation. The row is found by
			// walking up from the button to its ListViewMailboxComponent.
			var btn = msg.GameObject.GetComponent<Button>();
			btn.interactable = false;
			var component = msg.GameObject.GetComponentInParent<ListViewMailboxComponent>();

			yield return ProcessMailConfirm(component);

			btn.interactable = true;
			isConfirming = false;
		}

		/// <summary>
		/// Give runs the same confirm flow as Confirm. The branch taken depends on the row's mail
		/// type, not on which button was pressed.
		/// </summary>
		[Handler("CustomDialogCanvas/MailBoxDialog/Give", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_Give(Melvezo.InputAssistant.Clicked msg)
		{
			if (isConfirming)
			{
				yield break;
			}

			isConfirming = true;

			var btn = msg.GameObject.GetComponent<Button>();
			btn.interactable = false;
			var component = msg.GameObject.GetComponentInParent<ListViewMailboxComponent>();

			yield return ProcessMailConfirm(component);

			btn.interactable = true;
			isConfirming = false;
		}

		/// <summary>
		/// Not a coroutine: it only requests the ad when one is available. The ad row is handled
		/// later, in the WatchFinished handler.
		/// </summary>
		[Handler("CustomDialogCanvas/MailBoxDialog/WatchButton")]
		void Handler_WatchButton(Melvezo.InputAssistant.Clicked msg)
		{
			if (isConfirming)
			{
				return;
			}

			if (adModule.IsAvailable(AdKind.MailBox))
			{
				adModule.Show(AdKind.MailBox);
			}
		}

		[Handler]
		private IEnumerator Handler(AdModule.WatchFinished msg)
		{
			if (msg.AdKind != AdKind.MailBox)
			{
				yield break;
			}

			// After a mailbox ad finishes, the IsAdItem row is removed only if no further ad is
			// available; otherwise the row stays.
			if (false == adModule.IsAvailable(AdKind.MailBox))
			{
				int index = mailList.DataSource.FindIndex(_ => _.IsAdItem);
				yield return mailList.RemoveItemWithAnimation(index);
			}

		}



		[Handler("CustomDialogCanvas/MailBoxDialog/ConfirmButton", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_ConfirmButton(Melvezo.InputAssistant.Clicked msg)
		{
			if (isConfirming)
			{
				yield break;
			}

			isConfirming = true;

			// Every Button on the clicked object is disabled here and re-enabled after processing.
			var btns = msg.GameObject.GetComponents<Button>();
			foreach (var btn in btns)
			{
				btn.interactable = false;
			}
			var component = msg.GameObject.GetComponentInParent<ListViewMailboxComponent>();

			yield return ProcessMailConfirm(component);

			foreach (var btn in btns)
			{
				btn.interactable = true;
			}
			isConfirming = false;
		}

		[Handler("CustomDialogCanvas/MailBoxDialog/DeleteButton", Melvezo.ChoreScheme.SingleManaged)]
		private IEnumerator Handler_DeleteButton(Melvezo.InputAssistant.Clicked msg)
		{
			if (isConfirming)
			{
				yield break;
			}

			isConfirming = true;

			var btns = msg.GameObject.GetComponents<Button>();
			foreach (var btn in btns)
			{
				btn.interactable = false;
			}

			var component = msg.GameObject.GetComponentInParent<ListViewMailboxComponent>();

			// ProcessMailDelete does nothing for heart and heart-asking rows.
			yield return ProcessMailDelete(component);

			foreach (var btn in btns)
			{
				btn.interactable = true;
			}
			isConfirming = false;
		}

		[Handler]
		void Handler(ContentCountChanged msg)
		{
			UpdateNoMailText();
		}


		#endregion

		#region API

		/// <summary>
		/// The town menu is disabled immediately, while the show request goes out only after the
		/// given delay.
		/// </summary>
		public static void ShowDialog(float delayed = 0f)
		{
			new TownMenu.SetEnableCall() { Tag = "MailBoxDialog", EnableStatus = MenuType.None }.Dispatch();
			new MailBoxShowRequested().DelayedDispatch(delayed);
		}

		public bool IsActive()
		{
			// Reports only the dialog root's own active flag.
			return mailBoxDialog.GetActiveSelf();
		}

		#endregion

		#region 내부 구현

		IEnumerator ShowDialogImpl()
		{
			// Row buttons stay locked until the open tween has finished.
			isConfirming = true;
			adModule.Load(AdKind.MailBox);
			// 블럭도 반드시 외부에서 해야 한다. 지우지 말 것
			TownCanvasController.SetBlockStatus(true);

			// The tag comes from this module's ToString. CloseDialogImpl shows the menu again with
			// the same tag, so the two calls must match.
			new TownMenu.SetVisibleCall() { Tag = this.ToString(), VisibleStatus = MenuType.None }.Dispatch();


			// The list is rebuilt before the tween, so the zoom reveals current content.
			UpdateMailBox();
			yield return OpenDialog();

			isConfirming = false;
			yield break;
		}

		IEnumerator CloseDialogImpl(bool showTownMenu = true)
		{
			// The flag is left set after closing and is cleared by the next open.
			isConfirming = true;

			SoundModule.PlaySound("PopupClose", 1f, 0.2f);
			// The dialog is deactivated only after the zoom-out finishes, so the tween plays on a
			// visible object.
			dialogTweenChore = Chore.Execute(DialogAnimation.ZoomOut(mailBoxDialog, backgroundCg, true));
			yield return dialogTweenChore;

			mailBoxDialog.SetActive(false);
			canvasTr.SetActive(false);
			if (showTownMenu)
			{
				new TownMenu.SetVisibleCall() { Tag = this.ToString(), VisibleStatus = MenuType.All }.Dispatch();
			}

			TownCanvasController.SetBlockStatus(false);
			// Restores the order saved by OpenDialog.
			canvas.sortingOrder = originalSortingOrder;
			new Closed().Dispatch();
			yield break;

		}

		private IEnumerator OpenDialog()
		{
			// Example: with the town menu at 10 and the status bar at 20, the dialog becomes 9, so
			// both of those canvases draw above it while it is open.
			originalSortingOrder = canvas.sortingOrder;
			canvas.sortingOrder = Math.Min(townMenuCanvas.sortingOrder, statusCanvas.sortingOrder) - 1;

			SoundModule.PlaySound("PopupOpen");
			canvasTr.SetActive(true);
			// Starting from zero scale lets the zoom-in grow the dialog from nothing.
			mailBoxDialog.localScale = Vector3.zero;
			mailBoxDialog.SetActive(true);
			frame.SetActive(true);

			dialogTweenChore = Chore.Execute(DialogAnimation.ZoomIn(mailBoxDialog, backgroundCg, true));
			yield return dialogTweenChore;
		}

		private void UpdateMailBox()
		{
			// The list is fully replaced. The ad row is appended last, and only if an ad is
			// available at this moment.
			mailList.DataSource.Clear();

			foreach (var description in CollectMailList())
			{
				mailList.DataSource.Add(description);
			}

			if (adModule.IsAvailable(AdKind.MailBox))
			{
				mailList.DataSource.Add(new ListViewMailboxDescription()
				{
					IsAdItem = true
				});
			}

			// Checked after refilling, because the empty text depends on the new item count.
			UpdateNoMailText();
		}

		private IEnumerator ProcessMailConfirm(ListViewMailboxComponent component)
		{
			if (component.MailType == MailType.Heart)
			{
				// Example: with 3 current hearts and a row of 5 mail ids, heartAdd is min(5, 2) =
				// 2. GetRange(3, 2) takes the last two ids, Pop(2) leaves 3 in the row, and the
				// row is removed only when every id is taken.
				if (5 <= Heart.CurrentState.Count)
				{
					yield return BasicDialog.Wait(string.Empty, I18N.GetText("dialog_failHeartFull"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
					yield break;
				}

				// If login fails the operation stops silently and the row stays.
				var loginInfo = ConnectionModule.WaitForLoginReturn();
				yield return loginInfo;
				if (!loginInfo.Value)
				{
					yield break;
				}

				var heartImage = component.Heart;
				var heartAdd = Math.Min(component.MailIds.Count, 5 - Heart.CurrentState.Count);

				// Input is blocked only for the server round trip and released before any
				// animation plays.
				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
				var req = NewTakeMailsReq(component.MailIds.GetRange(component.MailIds.Count - heartAdd, heartAdd));
				yield return WaitFor.Reply(req);
				InputBlockModule.Allow();

				if (req.Success)
				{
					yield return heartStatus.FlyAndAddHeart(heartImage.transform.RectTransform(), heartAdd);
					if (heartAdd == component.MailIds.Count)
					{
						yield return mailList.RemoveItemWithAnimation(component.Index);
					}
					else
					{
						component.Pop(heartAdd);
					}
					// Dispatched after any successful take, whether part of the row or all of it.
					new FriendsHeartMenu.Changed().Dispatch();
				}
				else
				{
					yield return BasicDialog.Wait(I18N.GetText("dialog_takeHeartFailed"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
				}
			}
			else if ((component.MailType == MailType.HeartAsking))
			{
				// Hearts are sent back to every sender in the row, then the asking mails are
				// taken. Only the result of the take request decides success.
				var loginInfo = ConnectionModule.WaitForLoginReturn();
				yield return loginInfo;
				if (!loginInfo.Value)
				{
					yield break;
				}

				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

				yield return WaitFor.Reply(new MT.MailModule.SendHeartMailsReq() { ReceiverIds = component.SenderIds });

				var req = NewTakeMailsReq(component.MailIds);
				yield return WaitFor.Reply(req);

				InputBlockModule.Allow();

				if (req.Success)
				{
					yield return mailList.RemoveItemWithAnimation(component.Index);
					new FriendsHeartMenu.Changed().Dispatch();
				}
				else
				{
					yield return BasicDialog.Wait(I18N.GetText("dialog_acceptHeartRequestFailed"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
				}
			}
			else if ((component.MailType == MailType.SystemMail || component.MailType == MailType.GMMail))
			{
				// Expiry is checked against local UTC time. An expired row is announced and
				// removed without any server call.
				if (component.Mail.IsExpirable && component.Mail.ExpiredAtUtc < TimeModule.UtcNow())
				{
					yield return BasicDialog.Wait(I18N.GetText("desc_isExpiredMail"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
					yield return mailList.RemoveItemWithAnimation(component.Index);
					yield break;
				}

				var loginInfo = ConnectionModule.WaitForLoginReturn();
				yield return loginInfo;
				if (!loginInfo.Value)
				{
					yield break;
				}

				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

				// Tracking is switched off with the current values before the request. Each
				// reward's fly completion turns its own display back on, and all three are turned
				// back on afterwards, on success or failure.
				heartStatus.SetTrackMode(false, Heart.CurrentState);
				coinStatus.SetTrackMode(false, SyncResources.Coin);
				starStatus.SetTrackMode(false, SyncResources.Star);

				var req = NewTakeMailsReq(component.MailIds);
				yield return WaitFor.Reply(req);

				InputBlockModule.Allow();

				if (req.Success)
				{
					// Attachments with the Invalid fly type are skipped, and each flown attachment
					// gets a delay 0.3 longer than the previous one. Example: three flyable
					// attachments fly at 0, 0.3 and 0.6, delay ends at 0.9, and the wait below
					// lasts 1.1 game seconds.
					List<TownUtility.ItemFlyData> flyList = null;
					var delay = 0f;
					foreach (var serverItem in component.Mail.Attachments)
					{
						var itemFlyType = TownUtility.GetItemFlyTypeFromItemType(serverItem.Type);
						if (itemFlyType != TownUtility.ItemFlyType.Invalid)
						{
							var itemType = serverItem.Type;
							var itemCount = serverItem.Count;

							if (null == flyList)
							{
								flyList = new List<TownUtility.ItemFlyData>();
							}

							flyList.Add(new TownUtility.ItemFlyData()
							{
								Type = itemFlyType,
								Tr = component.MailIcon.transform,
								CanvasTr = itemFlyType == TownUtility.ItemFlyType.Item ? townMenuCanvasTr : statusCanvasTr,
								Delay = delay,
								FuncOnEnd = () =>
								{
									if (itemFlyType == TownUtility.ItemFlyType.Coin)
									{
										coinStatus.SetTrackMode(true, 0);
									}
									else if (itemFlyType == TownUtility.ItemFlyType.Star)
									{
										starStatus.SetTrackMode(true, 0);
									}
									else if (itemFlyType == TownUtility.ItemFlyType.Heart)
									{
										// Only the Heart item type charges hearts locally. Other
										// items with the Heart fly type just re-enable tracking.
										if (itemType == ServerItemType.Heart)
										{
											Heart.Charge(itemCount, -Heart.GetChargeElapsedTime(), allowOverCharge: true);
										}
										heartStatus.SetTrackMode(true, default(Heart.State));
									}
								}
							});
							delay += 0.3f;
						}
					}

					if (null != flyList)
					{
						// The fly chore is not awaited here; the fixed wait below covers it.
						Chore.Execute(TownUtility.ItemFlyChore(flyList));
					}

					yield return WaitFor.GameSeconds(delay + 0.2f);

					yield return mailList.RemoveItemWithAnimation(component.Index);
					heartStatus.SetTrackMode(true, default(Heart.State));
					coinStatus.SetTrackMode(true, 0);
					starStatus.SetTrackMode(true, 0);

					new FriendsHeartMenu.Changed().Dispatch();
				}
				else
				{
					heartStatus.SetTrackMode(true, default(Heart.State));
					coinStatus.SetTrackMode(true, 0);
					starStatus.SetTrackMode(true, 0);

					// Each id's result from the reply is reported. Expired shows a notice and
					// removes the row, and any other result shows a generic failure dialog.
					foreach (var res in req.MailIds)
					{
						if (res.Value == MailTakenResult.Expired)
						{
							yield return BasicDialog.Wait(I18N.GetText("desc_isExpiredMail"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
							yield return mailList.RemoveItemWithAnimation(component.Index);
						}
						else
						{
							yield return BasicDialog.Wait(I18N.GetText("dialog_mailReceiveFailed"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
						}
					}
				}
			}
		}
		private IEnumerator ProcessMailDelete(ListViewMailboxComponent component)
		{
			// Deleting heart and heart-asking rows does nothing.
			if (component.MailType == MailType.Heart)
			{
				yield break;
			}
			else if ((component.MailType == MailType.HeartAsking))
			{
				yield break;
			}
			else if ((component.MailType == MailType.SystemMail || component.MailType == MailType.GMMail))
			{
				var loginInfo = ConnectionModule.WaitForLoginReturn();
				yield return loginInfo;
				if (!loginInfo.Value)
				{
					yield break;
				}

				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

				// Deletion sends the same take request that confirm uses. The row is removed
				// whatever the reply says.
				var req = NewTakeMailsReq(component.MailIds);
				yield return WaitFor.Reply(req);

				InputBlockModule.Allow();

				yield return mailList.RemoveItemWithAnimation(component.Index);


				new FriendsHeartMenu.Changed().Dispatch();
			}
		}

		/// <summary>
		/// Row order is system and GM rows in mail order, then one combined heart-asking row, then
		/// heart rows. Heart and asking mails whose sender is not found as a friend are skipped.
		/// </summary>
		public List<ListViewMailboxDescription> CollectMailList()
		{
			var listDescription = new List<ListViewMailboxDescription>();
			takeMails.Clear();
			systemMails.Clear();

			ListViewMailboxDescription heart = null;
			ListViewMailboxDescription askingList = null;
			foreach (var mail in mailModule.Mails)
			{
				if (mail.Type == MailType.Heart)
				{
					ToyModule.FacebookUserInfo friend = mailModule.FindToyFriendByUserId(mail.SenderId);
					if (null == friend)
					{
						continue;
					}

					// Example: 12 heart mails produce rows of 5, 5 and 2. The last, partial row is
					// added after the loop.
					if (null != heart && heart.MailIds.Count >= 5)	//하트는 5개까지만 수령이 되므로 한 장에 6개 이상 넘어가지 않도록
					{
						takeMails.Add(heart);
						heart = null;
					}
					if (null == heart)
					{
						heart = new ListViewMailboxDescription();
						heart.Sprites = new List<Sprite>();
						heart.MailType = MailType.Heart;
						// The row's name is taken from the first sender in it.
						heart.SenderName = friend.Name;
					}
					heart.MailIds.Add(mail.Id);
					heart.SenderIds.Add(mail.SenderId);
					heart.ItemCount += 1;

					// Each sender contributes its profile image, or the fallback texture if none
					// is found.
					var texture = snsImageDownloader.Find(SnsImageDownloader.SnsType.Facebook, friend.SubId) ?? commonTexture;
					heart.Sprites.Add(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
				}
				else if (mail.Type == MailType.HeartAsking)
				{
					ToyModule.FacebookUserInfo friend = mailModule.FindToyFriendByUserId(mail.SenderId);
					if (null == friend)
					{
						continue;
					}

					// All asking mails merge into a single row, whatever their number.
					if (null == askingList)
					{
						askingList = new ListViewMailboxDescription();
						askingList.Sprites = new List<Sprite>();
						askingList.MailType = MailType.HeartAsking;
						askingList.SenderName = friend.Name;
					}
					askingList.MailIds.Add(mail.Id);
					askingList.SenderIds.Add(mail.SenderId);
					askingList.ItemCount += 1;

					var texture = snsImageDownloader.Find(SnsImageDownloader.SnsType.Facebook, friend.SubId) ?? commonTexture;
					askingList.Sprites.Add(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
				}
				else if (mail.Type == MailType.GMMail || mail.Type == MailType.SystemMail)
				{
					var systemDes = new ListViewMailboxDescription();
					systemDes.Mail = mail;
					systemDes.MailType = mail.Type;
					var senderName = mail.SenderDisplayName;

					// A SystemMail without a sender name gets a fixed title, and a GMMail falls
					// back to its enum name.
					if (senderName.IsNullOrEmpty())
					{
						senderName = mail.Type == MailType.SystemMail ? "Runway Story" : mail.Type.ToString();
					}

					systemDes.SenderName = senderName;

					systemDes.Text = mail.Content;
					// Content such as "3" is replaced with the localized desc_systemMail3. Content
					// of 0, of 20 or above, or that is not an integer is shown as it is.
					if (!mail.Content.IsNullOrEmpty() && mail.Content.IsIntFormat())
					{
						var systemMailId = mail.Content.ToInt(0);
						if (systemMailId != 0 && systemMailId < 20)
						{
							systemDes.Text = I18N.GetText(String.Format("desc_systemMail{0}", systemMailId));
						}
					}

					if (mail.IsExpirable)
					{
						// The remaining-time text is computed once, when the list is built.
						systemDes.TimeLeftText = (TimeModule.UtcNow() < mail.ExpiredAtUtc)
							? string.Format(I18N.GetText("desc_mailExpiring"), I18N.GetLocalizedTimeSpanShort(mail.ExpiredAtUtc - TimeModule.UtcNow()))
							: I18N.GetText("desc_expired");
					}
					else
					{
						systemDes.TimeLeftText = string.Empty;
					}

					systemDes.MailIds.Add(mail.Id);
					systemDes.ItemCount = 0;
					// Only the first attachment sets the row's count, type and icon. An unlisted
					// type leaves Icon unset.
					if (mail.Attachments.Count > 0)
					{
						var item = mail.Attachments[0];
						systemDes.ItemCount = item.Count;
						systemDes.ItemType = item.Type;

						switch (item.Type)
						{
							case ServerItemType.Heart:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_heart");
								break;
							case ServerItemType.InfiniteHeart:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_heart_infinity");
								break;
							case ServerItemType.BoosterRocketAndButterfly:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_BoosterItem_1");
								break;
							case ServerItemType.BoosterBomb:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_BoosterItem_2");
								break;
							case ServerItemType.BoosterCube:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_BoosterItem_3");
								break;
							case ServerItemType.Eraser:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_eraser");
								break;
							case ServerItemType.Hammer:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_hammer");
								break;
							case ServerItemType.Scissors:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_scissors");
								break;
							case ServerItemType.Star:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_star");
								break;
							case ServerItemType.EventTicket:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_ticket");
								break;
							case ServerItemType.CashCoin:
							case ServerItemType.FreeCoin:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_coinshop");
								break;
							case ServerItemType.InfiniteBoosterRocketAndButterfly:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_InfiniteBoosterItem_1");
								break;
							case ServerItemType.InfiniteBoosterBomb:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_InfiniteBoosterItem_2");
								break;
							case ServerItemType.InfiniteBoosterCube:
								systemDes.Icon = Resources.Load<Sprite>("UI/Icons/mail_InfiniteBoosterItem_3");
								break;
							default:
								break;
						}
					}

					systemMails.Add(systemDes);
				}
			}
			// Adds the final, partial heart row.
			if (null != heart)
			{
				takeMails.Add(heart);
			}

			listDescription.AddRange(systemMails);

			if (null != askingList)
			{
				listDescription.Add(askingList);
			}

			listDescription.AddRange(takeMails);

			return listDescription;
		}

		private void UpdateNoMailText()
		{
			// Counts the list's current items, including the ad row when it is present.
			noMailText.SetActive(mailList.GetItemsCount() == 0);
		}

		/// <summary>
		/// TryAdd collapses duplicate ids into one entry, each starting as None. The reply fills in
		/// per-id results, which the system-mail failure path reads.
		/// </summary>
		private MailModule.TakeMailsReq NewTakeMailsReq(List<long> mailIds)
		{
			var req = new MailModule.TakeMailsReq();
			req.MailIds = new Dictionary<long, MailTakenResult>();
			foreach (var mailId in mailIds)
			{
				req.MailIds.TryAdd(mailId, MailTakenResult.None);
			}
			return req;
		}

		#endregion
	}
}
