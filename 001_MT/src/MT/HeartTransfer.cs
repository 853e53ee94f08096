/*
 * Builds the friend list for the heart send/request dialog and sends the chosen recipients to the
 * server. CollectFriendList turns friends that have a Facebook match into slots, sorts them and
 * packs them into rows of six. GetChargeRemainTime is the cooldown rule that the list view also
 * uses to decide which slots can be checked. Transfer drops the player's own id, waits for login
 * and sends one mail request while input is blocked.
 */
using Melvezo;
using static Melvezo.ToyModule;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class HeartTransfer : Module
	{
		[Injection]
		private MailModule mailModule;
		
		[Injection]
		private ServerModule serverModule;

		[Injection]
		private SnsImageDownloader snsImageDownloader;

		public enum Order
		{
			None,
			Send,
			Request
		}

		public class Friend
		{
			public int Id;
			public string Name;
			public int Level;
		}

		private const int HEART_TRANSFER_DURATION = 21600; // 6시간(초)
		private Texture2D commonTexture = Resources.Load<Texture2D>("UI/Icons/facebook_anonymous");
		/// <summary>
		/// Set only by the dev command below; when on, CollectFriendList appends 100 fake friends
		/// and Transfer logs the ids instead of contacting the server.
		/// </summary>
		private bool testMode = false;
		
		/// <summary>
		/// Reused on every CollectFriendList call: the list it returns is this field, so a later
		/// call clears and refills what earlier callers hold.
		/// </summary>
		private List<ListViewHeartTransferDescription> collectedList = new List<ListViewHeartTransferDescription>();
		private List<HeartTransferFriendSlot> tempList = new List<HeartTransferFriendSlot>();

		public override void OnRegistered()
		{
			base.OnRegistered();
		}

		[Handler]
		private IEnumerator Handler(Dialog.Confirmed msg)
		{
			HeartTransferDialog dialog = msg.Dialog as HeartTransferDialog;
			// The notice appears only when the confirmed dialog is a heart transfer dialog whose
			// last confirm covered zero friends and no slot is enabled.
			if (dialog != null && 0 == dialog.LastConfirmedCount && !dialog.AnyEnable)
				yield return BasicDialog.Wait(string.Empty, dialog.Order == HeartTransfer.Order.Send ? "dialog_noSendable".GetText() : "dialog_noRequestable".GetText(), "btn_ok".GetText(), DialogOptions.AutoClose);
		}

		public List<ListViewHeartTransferDescription> CollectFriendList(Order order)
		{
			collectedList.Clear();
			tempList.Clear();

			foreach (MT.Common.Friend friend in mailModule.Friends)
			{
				// Friends with no matching Facebook entry are skipped and never appear in the
				// list.
				FacebookUserInfo externalFriend = mailModule.FindToyFriendByNpsn(friend.Npsn);
				if (externalFriend != null)
				{
					// Falls back to the anonymous icon when no downloaded picture exists yet;
					// ListViewHeartTransfer.UpdateImage can swap it later by Npsn.
					var pic = snsImageDownloader.Find(SnsImageDownloader.SnsType.Facebook, externalFriend.SubId) ?? commonTexture;
					var sprite = Sprite.Create(pic, new Rect(0.0f, 0.0f, pic.width, pic.height), Vector2.zero);

					string name = externalFriend.Name;

					var slot = new HeartTransferFriendSlot()
					{
						Id = friend.UserId,
						Npsn = friend.Npsn,
						Picture = sprite,
						Name = name,
						Level = friend.StageNumber,
						LastTransferTime = (order == Order.Send ? friend.LastHeartSendingTime : friend.LastHeartAskingTime)
					};
					slot.IsChecked = GetChargeRemainTime(slot.LastTransferTime) == 0;

					tempList.Add(slot);
				}
			}

			if (testMode)
			{
				for (int i = 0; i < 100; ++i)
				{
					var testFriend = new HeartTransferFriendSlot()
					{
						Id = i,
						Npsn = string.Empty,
						Picture = Sprite.Create(null, new Rect(0.0f, 0.0f, 100, 100), Vector2.zero),
						Name = string.Format("TEST_{0}", i),
						Level = i,
						LastTransferTime = TimeModule.Now().AddDays(-1)
					};
					testFriend.IsChecked = GetChargeRemainTime(testFriend.LastTransferTime) == 0;
					
					tempList.Add(testFriend);
				}
			}
			
			// Ready friends (remaining 0) sort before cooling ones, and cooling ones by least
			// remaining time; within the same group, higher level comes first. E.g. remaining 0 vs
			// 300 gives -300, so the ready one is first; two ready friends at levels 12 and 30
			// give 18, so level 30 is first.
			tempList.Sort((HeartTransferFriendSlot slot1, HeartTransferFriendSlot slot2) => 
			{
				int remainTime1 = GetChargeRemainTime(slot1.LastTransferTime);
				int remainTime2 = GetChargeRemainTime(slot2.LastTransferTime);

				if ((remainTime1 == 0 && remainTime2 == 0) ||
					(remainTime1 != 0 && remainTime2 != 0))
				{
					return slot2.Level - slot1.Level;
				}
				else
				{
					return remainTime1 - remainTime2;
				}
			});

			if (0 == tempList.Count)
				return collectedList;

			var data = new ListViewHeartTransferDescription();
			for (int i = 0; i < tempList.Count; ++i)
			{
				// Starts a new row once the current one holds six, so 14 friends give rows of 6, 6
				// and 2.
				if (6 <= data.Friends.Count)
				{
					collectedList.Add(data);
					data = new ListViewHeartTransferDescription();
				}
				data.Friends.Add(tempList[i]);
			}
			collectedList.Add(data);
			tempList.Clear();

			return collectedList;
		}

		public static int GetChargeRemainTime(DateTime lastTime)
		{
			// Seconds since lastTime, measured against UTC now: a 2-hour-old time gives elapsed
			// 7200 and 21600 - 7200 = 14400 seconds left. The result is clamped at 0 once the
			// window passes; a future lastTime yields more than the full duration.
			int elapsed = (int)(DateTime.UtcNow - lastTime).TotalSeconds;
			// The Dev variant shortens the cooldown to 180 seconds.
			int duration = GameSystem.IsConfigCase("Variant", "Dev") ? 60 * 3 : HEART_TRANSFER_DURATION;
			return Math.Max(duration - elapsed, 0);
		}

		public static string GetChargeRemainTimeString(DateTime lastTime)
		{
			var ts = TimeSpan.FromSeconds(GetChargeRemainTime(lastTime));
			return Model.I18N.GetLocalizedTimeSpanShort(ts);
		}

		[DevCommand("MT TOWN", "하트 전송 테스트모드")]
		private void HeartTestModeOn()
		{
			testMode = true;
		}

		public IEnumerator Transfer(Order e, List<long> idList)
		{
			// Removes the first occurrence of the player's own id from the caller's list itself,
			// before sending.
			if (idList.Contains(serverModule.UserId))
				idList.Remove(serverModule.UserId);
			
			if (testMode)
			{
				Debug.LogFormat("ID LIST COUNT = {0}", idList.Count);
				foreach (var id in idList)
					Debug.LogFormat("ID #{0}", id);
				yield break;
			}

			// Both branches follow the same order: stop if login fails, block input, send the mail
			// request, wait for the reply, unblock, then show a failure dialog. Order.None sends
			// nothing.
			if (Order.Request == e)
			{
				var loginEnumerator = ConnectionModule.WaitForLoginReturn(false);
				yield return loginEnumerator;

				if (loginEnumerator.Value == false)	// 로그인이 실패했으면 화면을 진행하지 않는다.
					yield break;

				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

				MailModule.SendHeartAskingMailsReq req = new MailModule.SendHeartAskingMailsReq();
				req.ReceiverIds = idList;

				yield return WaitFor.Reply(req);

				InputBlockModule.Allow();

				if (false == req.Success)
					yield return BasicDialog.Wait("dialog_requestHeartFailed".GetText(), "btn_ok".GetText(), DialogOptions.AutoCloseChildDialog);
			}
			else if (Order.Send == e)
			{
				var loginEnumerator = ConnectionModule.WaitForLoginReturn(false);
				yield return loginEnumerator;

				if (loginEnumerator.Value == false)	// 로그인이 실패했으면 화면을 진행하지 않는다.
					yield break;

				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

				MailModule.SendHeartMailsReq req = new MailModule.SendHeartMailsReq();
				req.ReceiverIds = idList;

				yield return WaitFor.Reply(req);

				InputBlockModule.Allow();

				if (false == req.Success)
					yield return BasicDialog.Wait("dialog_sendHeartFailed".GetText(), "btn_ok".GetText(), DialogOptions.AutoCloseChildDialog);
			}
		}
	}
}
