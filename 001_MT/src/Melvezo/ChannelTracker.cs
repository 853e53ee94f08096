/*
 * Tracks requests passing through a channel so each can be answered even if the channel closes.
 * Each initialized tracker holds an id from a static table shared by all trackers. Outgoing
 * requests save their FlagTrackerId and ReplyAs, are stamped with that id, and get the saved
 * values back when tracking ends. Incoming requests receive a fresh request id and are stored
 * until EndInTracking finds them by it. Initialize and Cleanup bracket use, and Cleanup answers
 * every incoming request still held.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class ChannelTracker
	{
		private static object trackerIdLock = new object();
		private static List<bool> trackerIdUsed = new List<bool>();
		private int lastRequestId = 0;

		static ChannelTracker()
		{
			// Index 0 is marked used, so acquired ids start at 1 and 0 can mean none or failure.
			trackerIdUsed.Fill(16);
			trackerIdUsed[0] = true;    // 비사용 설정
		}

		public bool IsInitialized { get; private set; }
		public int Id { get; private set; }
		/// <summary>
		/// Maps each outgoing request to the FlagTrackerId and ReplyAs it carried before stamping.
		/// </summary>
		private Dictionary<RequestBase, Info> outReqToInfo = new Dictionary<RequestBase, Info>();
		/// <summary>
		/// Request id to incoming request, searchable both ways.
		/// </summary>
		private BiDictionary<int, RequestBase> idToInReq = new BiDictionary<int, RequestBase>();

		//----------------------------------------------------------------

		private struct Info
		{
			private int trackerId;
			private object replyAs;

			//----------------------------------------------------------------

			public static Info Reserve(RequestBase req)
			{
				return new Info { trackerId = req.FlagTrackerId, replyAs = req.ReplyAs };
			}

			//----------------------------------------------------------------

			public void Restore(RequestBase req)
			{
				req.FlagTrackerId = trackerId;
				req.ReplyAs = replyAs;
			}
		}

		//----------------------------------------------------------------

		public void Initialize()
		{
			if (IsInitialized)
			{
				return;
			}

			Id = AcquireTrackerId();
			lastRequestId = 0;
			IsInitialized = true;
		}

		//----------------------------------------------------------------

		public void Cleanup()
		{
			if (!IsInitialized)
			{
				return;
			}

			// Outgoing records are dropped without replies, so ReplyOutRequestsByChannelClosed has
			// to run before this to answer them.
			outReqToInfo.Clear();
			ReplyInRequestsByChannelClosed();
			ReleaseTrackerId(Id);
			Id = 0;
			IsInitialized = false;
		}

		//----------------------------------------------------------------

		public bool IsTracking(MessageCore msg)
		{
			// Before Initialize and after Cleanup, Id is 0.
			return (msg.FlagTrackerId == Id);
		}

		//----------------------------------------------------------------

		public void BeginOutTracking(RequestBase req)     // FlagTrackerId 붙이고
		{
			// Uses indexer assignment, so beginning again for the same request replaces its saved
			// state.
			outReqToInfo[req] = Info.Reserve(req);
			req.FlagTrackerId = Id;
		}

		//----------------------------------------------------------------

		public bool EndOutTracking(RequestBase req)
		{
			Info info;
			if (!outReqToInfo.TryGetValue(req, out info))
			{
				return false;
			}

			info.Restore(req);
			outReqToInfo.Remove(req);
			return true;
		}

		//----------------------------------------------------------------

		public void BeginInTracking(RequestBase req)
		{
			var requestId = NewRequestId();
			req.FlagRequestId = requestId;
			idToInReq.Add(requestId, req);
		}

		//----------------------------------------------------------------

		public RequestBase EndInTracking(RequestBase req)
		{
			// Lookup uses only FlagRequestId, so the argument can be a different instance carrying
			// the same id; returns null when the id is not held.
			var inReq = idToInReq.ToSecondOrDefault(req.FlagRequestId);

			if (inReq != null)
			{
				idToInReq.RemoveFirst(req.FlagRequestId);
			}

			return inReq;       // 찾은 원본
		}

		//----------------------------------------------------------------

		public void ReplyOutRequestsByChannelClosed(MessageBridgeQueue queue, MessageBridge.Link link)
		{
			// Each request gets its saved fields back and the channel-closed mark before its reply
			// is queued; nothing is sent from here.
			foreach (var i in outReqToInfo)
			{
				var req = i.Key;
				i.Value.Restore(req);
				req.SetChannelClosed();

				queue.EnqueueReply(link, req);      // Queue에 답장을 예약해 둔다.
			}
			outReqToInfo.Clear();
		}

		//----------------------------------------------------------------

		public void ReplyInRequestsByChannelClosed()
		{
			foreach (var i in idToInReq)
			{
				var req = i.Value;
				req.SetChannelClosed();
				req.Reply();
			}

			idToInReq.Clear();
		}

		//----------------------------------------------------------------

		private static int AcquireTrackerId()
		{
			// First free slot wins: with ids 1 and 2 in use and 1 then released, the next call
			// returns 1. With every slot taken it logs and returns 0.
			lock (trackerIdLock)
			{
				var size = trackerIdUsed.Count;

				for (int i = 1; i < size; ++i)
				{
					if (!trackerIdUsed[i])
					{
						trackerIdUsed[i] = true;
						return i;       // 일단 배열 인덱스를 TrackerId로 쓴다.
					}
				}
			}

			Debug.LogError("ChannelTracker.AcquireTrackerId(): No more TrackerId available.");
			return 0;   // 에러
		}

		//----------------------------------------------------------------

		private static void ReleaseTrackerId(int trackerId)
		{
			lock (trackerIdLock)
			{
				// Ids outside 1 to Count-1, or not currently held, are logged and ignored.
				if ((trackerId <= 0) || (trackerIdUsed.Count <= trackerId))
				{
					Debug.LogError("ChannelTracker.ReleaseTrackerId(): Invalid TrackerId: " + trackerId); 
					return;
				}

				if (!trackerIdUsed[trackerId])
				{
					Debug.LogError("ChannelTracker.ReleaseTrackerId(): TrackerId not acquired: " + trackerId);
					return;
				}

				trackerIdUsed[trackerId] = false;
			}
		}

		//----------------------------------------------------------------
		// Request에 부여할 고유 번호 생성. 0는 금지.

		private int NewRequestId()      
		{
			// Each id is derived from the previous one through GetNextRequestId and kept as the
			// new last id.
			return lastRequestId = MessageCore.GetNextRequestId(lastRequestId);
		}
	}
}
