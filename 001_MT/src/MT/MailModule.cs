/*
 * Keeps the local mail list and two friend lists, one from the game server and one from the toy
 * SNS service, and answers requests that fetch or take mail and send hearts. Each request handler
 * first makes sure the player is logged in, then sends the matching protocol request and changes
 * local state only after it succeeds. Mail changes dispatch Updated, and the shown-mail ids in
 * BasicStorage are kept limited to mails still present. Friend registration runs only once both
 * friend lists have arrived and they disagree.
 */
using Melvezo;
using MT.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Friend = MT.Common.Friend;

namespace MT
{
	public class MailModule : Module
	{
		#region Messages

		/// <summary>
		/// Dispatched by SetMail and RemoveMails. This module also handles it, so a mail change
		/// from any source ends a running mail check.
		/// </summary>
		public class Updated : MessageBase
		{
		}

		public class ShownMailIdsUpdated : MessageBase
		{
		}

		#endregion

		#region Requests

		public class FetchMailsReq : SuccessRequestBase
		{
		}

		public class TakeMailsReq : SuccessRequestBase
		{
			/// <summary>
			/// The caller fills in the keys as the mail ids to take. Only the keys are sent, and on
			/// success the whole dictionary is replaced by the server's taken results.
			/// </summary>
			[RequestReply] public Dictionary<long, MT.Protocol.MailTakenResult> MailIds;
		}

		public class SendHeartAskingMailsReq : SuccessRequestBase
		{
			public List<long> ReceiverIds;
		}

		public class SendHeartMailsReq : SuccessRequestBase
		{
			public List<long> ReceiverIds;
		}

		/// <summary>
		/// Count limits the fetch attempts and Interval is the wait in game seconds after each
		/// failed attempt. Both are passed to CheckMailChore.
		/// </summary>
		public class CheckMail : MessageBase
		{
			public int Count;
			public float Interval;
		}

		#endregion

		#region Member

		public List<Friend> ServerFriends = new List<Friend>();
		public List<Melvezo.ToyModule.FacebookUserInfo> ToyFriends = new List<Melvezo.ToyModule.FacebookUserInfo>();
		public Melvezo.ToyModule.FacebookUserInfo ToyUser;
		public List<MT.Common.Mail> Mails = new List<MT.Common.Mail>();

		[Melvezo.Injection]
		private ServerModule serverModule;

		/// <summary>
		/// Both ready flags must be set before IsRefreshRequired can report a refresh. They are
		/// cleared when the account is cleared.
		/// </summary>
		private bool isServerFriendsReady;
		/// <summary>
		/// Compared with toySnsId, so a different SNS account on either side forces friend
		/// registration.
		/// </summary>
		private string serverSnsId;
		private bool isToyFriendsReady;
		private string toySnsId;

		[Managed]
		private Chore checkMailChore;
		/// <summary>
		/// Cleared when each CheckMailChore starts and set by the Updated handler, so the retry
		/// loop can tell that mails arrived by another path.
		/// </summary>
		private bool isUpdated;

		/// <summary>
		/// One instance is reused for every dispatch.
		/// </summary>
		private Updated updatedMsg = new Updated();

		#endregion

		#region Public

		public List<Friend> Friends { get { return ServerFriends; } }

		public override void OnRegistered()
		{
		}

		public override void OnUnregistering()
		{
		}

		public Friend FindMailSender(MT.Common.Mail mail)
		{
			return FindServerFriend(mail.SenderId);
		}

		public Friend FindFriend(long userId)
		{
			return FindServerFriend(userId);
		}

		/// <summary>
		/// Toy friends hold the npsn as a long, while server friends hold it as a string, so the
		/// text is converted before matching.
		/// </summary>
		public Melvezo.ToyModule.FacebookUserInfo FindToyFriendByNpsn(string npsnStr)
		{
			var npsn = npsnStr.ToLong();
			var friend = ToyFriends.FindByKey(f => f.Npsn, npsn);
			return friend;
		}

		public Melvezo.ToyModule.FacebookUserInfo FindToyFriendByFacebookId(string fbId)
		{
			return ToyFriends.FindByKey(f => f.SubId, fbId);
		}

		/// <summary>
		/// Returns null when the user is not a server friend, and also when no toy friend shares
		/// that friend's npsn.
		/// </summary>
		public Melvezo.ToyModule.FacebookUserInfo FindToyFriendByUserId(long userId)
		{
			var friend = FindFriend(userId);
			if (friend == null)
			{
				return null;
			}

			return FindToyFriendByNpsn(friend.Npsn);
		}

		#endregion

		#region private

		[Melvezo.Handler]
		private void Handler(LogoutModule.AccountCleared msg)
		{
			ServerFriends.Clear();
			ToyFriends.Clear();
			Mails.Clear();
			isServerFriendsReady = false;
			isToyFriendsReady = false;
		}

		/// <summary>
		/// A failed sync leaves the earlier mails, friends and SNS id in place.
		/// </summary>
		[Melvezo.ReplyHandler]
		private void Handler(MT.Protocol.SyncReqV2 req)
		{
			if (!req.Success)
			{
				return;
			}

			SetMail(req.Mails);
			SetServerFriends(req.Friends);
			serverSnsId = req.SnsId;
		}

		/// <summary>
		/// Replies success at once when no refresh is needed, so login does not wait on a server
		/// call in that case.
		/// </summary>
		[Melvezo.RequestHandler]
		private IEnumerator Handler(ServerModule.LoginTaskFriendReq req)
		{
			var args = new RegisterFriendsArgs();
			yield return RegisterFriendsChore(args);
			req.ReplyResult(args.Success);
		}

		[Melvezo.Handler]
		private void Handler(Melvezo.ToyModule.FacebookUserInfoReceived msg)
		{
			ToyUser = msg.UserInfo;
		}

		/// <summary>
		/// The image download includes the player and all friends. Registration runs here only
		/// while the server connection is open; otherwise the login friend request does it.
		/// </summary>
		[Melvezo.Handler]
		private IEnumerator Handler(Melvezo.ToyModule.FacebookFriendsReceived msg)
		{
			isToyFriendsReady = true;
			toySnsId = msg.FacebookId;
			ToyFriends = msg.Friends;

			var snsDownloadCall = new SnsImageDownloader.DownloadCall();
			snsDownloadCall.List = new List<Melvezo.ToyModule.FacebookUserInfo>();
			snsDownloadCall.List.Add(ToyUser);
			snsDownloadCall.List.AddRange(ToyFriends);
			snsDownloadCall.Dispatch();

			if (!serverModule.IsOpened)
			{
				yield break;
			}

			var args = new RegisterFriendsArgs();
			yield return RegisterFriendsChore(args);
			if (!args.Success)
			{
				UnityEngine.Debug.LogError("MailModule.Handler(): RegisterFriendsReq failed.");
			}
		}

		/// <summary>
		/// A successful fetch replaces the whole mail list instead of merging it.
		/// </summary>
		[Melvezo.RequestHandler]
		private IEnumerator Handler(FetchMailsReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.FetchMailsReq();
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			SetMail(ptReq.Mails);
			req.ReplyResult(true);
		}

		[Melvezo.RequestHandler]
		private IEnumerator Handler(TakeMailsReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.TakeMailsReq();
			ptReq.MailIds = req.MailIds.Keys.ToList();
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// Mails are removed by the ids that were sent, not by the taken results.
			RemoveMails(ptReq.MailIds);
			req.MailIds = ptReq.TakenResults;
			req.ReplyResult(true);
		}

		[Melvezo.RequestHandler]
		private IEnumerator Handler(SendHeartAskingMailsReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.SendHeartAskingMailsReq();
			ptReq.ReceiverIds = req.ReceiverIds;
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// Timestamps change only after the server has accepted the request.
			foreach (var id in req.ReceiverIds)
			{
				var friend = FindFriend(id);
				friend.LastHeartAskingTime = DateTime.UtcNow;
			}

			req.ReplyResult(true);
		}

		[Melvezo.RequestHandler]
		private IEnumerator Handler(SendHeartMailsReq req)
		{
			yield return ServerModule.AssureLoginOrExit(req);

			var ptReq = new MT.Protocol.SendHeartMailsReq();
			ptReq.ReceiverIds = req.ReceiverIds;
			yield return WaitFor.Reply(ptReq);
			if (!ptReq.Success)
			{
				yield return Exit.ReplyResult(req, false);
			}

			// Counts one sent heart per receiver id.
			MT.UserRecord.Increase(UserRecordType.SendHeart, req.ReceiverIds.Count);

			foreach (var id in req.ReceiverIds)
			{
				var friend = FindFriend(id);
				friend.LastHeartSendingTime = DateTime.UtcNow;
			}

			req.ReplyResult(true);
		}

		[Melvezo.Handler]
		private void Handler(CheckMail msg)
		{
			// While a check is running, new CheckMail messages are dropped along with their count
			// and interval.
			if (checkMailChore != null && checkMailChore.IsExecuting)
			{
				return;
			}
			Smart.Cleanup(ref checkMailChore);
			checkMailChore = Chore.Execute(CheckMailChore, msg.Count, msg.Interval);
		}

		[Melvezo.Handler]
		private void Handler(Updated msg)
		{
			isUpdated = true;
		}

		[DevCommand("INAPP & TOY", "친구 정보 모두 출력")]
		private void PrintAllFriends()
		{
			UnityEngine.Debug.Log("Friends Count = " + Friends.Count);

			foreach (var f in Friends)
			{
				var toyFriend = FindToyFriendByNpsn(f.Npsn);
				UnityEngine.Debug.LogFormat("{0}({1}) {2} -> {3}, {4}({5}), {6}, {7}", f.UserId, f.Npsn, toyFriend != null ? toyFriend.Name : "null", f.StageNumber, f.ButterflyEventId, f.ButterflyCatchCount, f.LastHeartAskingTime, f.LastHeartSendingTime);
			}
		}

		[Melvezo.Handler]
		private void Handler(FriendsHeartMenu.DialogOpened msg)
		{
			AllMailIdsToShown();
		}

		private void SetServerFriends(List<Friend> friends)
		{
			isServerFriendsReady = true;
			ServerFriends = friends;
		}

		/// <summary>
		/// Both directions are checked because equal counts can still hide a difference. For
		/// example, server npsns {1,1,2} against toy {1,2,3} passes the first loop, but the second
		/// finds 3 missing.
		/// </summary>
		private bool IsRefreshRequired()
		{
			if (!isToyFriendsReady || !isServerFriendsReady)
			{
				return false;
			}

			if (serverSnsId != toySnsId)
			{
				return true;
			}

			if (ToyFriends.Count != ServerFriends.Count)
			{
				return true;
			}

			foreach (var friend in ServerFriends)
			{
				var toyFriend = FindToyFriendByNpsn(friend.Npsn);
				if (toyFriend == null)
				{
					return true;
				}
			}

			foreach (var toyFriend in ToyFriends)
			{
				var serverFriend = FindServerFriendByNpsn(toyFriend.Npsn);
				if (serverFriend == null)
				{
					return true;
				}
			}

			return false;
		}

		private Friend FindServerFriend(long userId)
		{
			return ServerFriends.FindByKey(f => f.UserId, userId);
		}

		private Friend FindServerFriendByNpsn(long npsn)
		{
			// Server friends store the npsn as a string, so the long is formatted before
			// comparing.
			var npsnStr = npsn.ToString();
			return ServerFriends.FindByKey(f => f.Npsn, npsnStr);
		}

		private MT.Common.Mail FindMail(long mailId)
		{
			return Mails.FindByKey(m => m.Id, mailId);
		}

		/// <summary>
		/// On success the server's reply becomes ServerFriends, so the next IsRefreshRequired
		/// compares against the registered list.
		/// </summary>
		private IEnumerator RegisterFriendsChore(RegisterFriendsArgs args)
		{
			if (!IsRefreshRequired())
			{
				args.Success = true;
				yield break;
			}

			var req = new MT.Protocol.RegisterFriendsReq();
			req.SnsId = toySnsId;
			req.FriendNpsns = new List<string>();
			foreach (var toyFriend in ToyFriends)
			{
				req.FriendNpsns.Add(toyFriend.Npsn.ToString());
			}

			yield return WaitFor.Reply(req);
			args.Success = req.Success;
			if (args.Success)
			{
				SetServerFriends(req.Friends);
			}
		}

		private class RegisterFriendsArgs : SuccessChoreArgs
		{
		}

		/// <summary>
		/// Shown ids are pruned before Updated is dispatched, so listeners never see ids for mails
		/// that are gone.
		/// </summary>
		private void SetMail(List<MT.Common.Mail> mails)
		{
			Mails = mails;
			CleanShownMailIds();
			updatedMsg.Dispatch();
		}

		/// <summary>
		/// Updated is dispatched whenever any ids were given, even if none matched a local mail.
		/// </summary>
		private void RemoveMails(List<long> mailIds)
		{
			foreach (var id in mailIds)
			{
				var mail = FindMail(id);
				Mails.Remove(mail);
			}

			if (0 < mailIds.Count)
			{
				updatedMsg.Dispatch();
			}
		}

		/// <summary>
		/// With count 3 and interval 2, it makes up to three fetches, and each failed one is
		/// followed by a 2-second wait. It stops early on success or when isUpdated becomes set.
		/// </summary>
		private IEnumerator CheckMailChore(int count, float interval)
		{
			isUpdated = false;
			var tryCount = 0;
			while (tryCount < count)
			{
				++tryCount;
				var req = new FetchMailsReq();
				yield return WaitFor.Reply(req);
				if (req.Success || isUpdated)
				{
					yield break;
				}
				yield return WaitFor.GameSeconds(interval);
			}
		}

		/// <summary>
		/// Iterates over a ToList copy so that ids can be removed from the stored collection during
		/// the loop.
		/// </summary>
		private void CleanShownMailIds()
		{
			foreach (var id in MT.Model.BasicStorage.ShownMailIds.ToList())
			{
				var isFound = false;
				foreach (var mail in Mails)
				{
					if (mail.Id == id)
					{
						isFound = true;
						break;
					}
				}
				if (!isFound)
				{
					MT.Model.BasicStorage.ShownMailIds.Remove(id);
				}
			}

			Melvezo.StorageModule.Save<MT.Model.BasicStorage>();
		}

		/// <summary>
		/// Runs when the hearts dialog opens. The Contains check keeps each mail id in the stored
		/// list only once.
		/// </summary>
		private void AllMailIdsToShown()
		{
			foreach (var mail in Mails)
			{
				if (!MT.Model.BasicStorage.ShownMailIds.Contains(mail.Id))
				{
					MT.Model.BasicStorage.ShownMailIds.Add(mail.Id);
				}
			}

			Melvezo.StorageModule.Save<MT.Model.BasicStorage>();
			new ShownMailIdsUpdated().Dispatch();
		}

		#endregion

	}
}
