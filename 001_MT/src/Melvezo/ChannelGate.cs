/*
 * Connects one channel to the game-wide dispatcher. Protocol message types dispatched locally
 * become packets sent on the channel, and packets read from the channel become messages dispatched
 * locally. Initialize fixes the direction, then Activate binds a connected channel and runs a
 * version handshake; handlers pass traffic only after the handshake succeeds. Requests crossing
 * the channel are tracked in two pooled tables, so each reply can be matched and its filter
 * restored. All handlers share the isDispatching flag, so a message the gate dispatches itself is
 * not echoed back to the channel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	//----------------------------------------------------------------
	// 1. Channel에 Connected된 쌍방향 MessageBridge
	// 2. Register Request/Reply 처럼 필터 조작하여 트래킹
	// 3. 지정된 Filter의 Message만 전송
	// 4. 자기 필터의 패킷만 디스패치
	// 5. 포폴 맞춰서 Close시 Request 전부 처리
	// 6. 필요시 handshaking 
	//----------------------------------------------------------------

	public class ChannelGate
	{
		/// <summary>
		/// Pooled record for one in-flight request: the request, the filter it carried when the
		/// entry was made, and the token used to match its reply. Entries return to entryPool with
		/// all three fields nulled.
		/// </summary>
		private class RequestEntry
		{
			public RequestBase Req;
			public object OriginalFilter;
			public TokenFilter Token;
		}

		public MessageProtocol Protocol;
		public MessageDirection Direction;
		/// <summary>
		/// Opposite of Direction, set in Initialize; it decides which request types get a
		/// ReplyHandler.
		/// </summary>
		public MessageDirection CounterDirection;
		public IChannel Channel = null;
		/// <summary>
		/// Stays false until the version handshake succeeds; every outbound handler and the normal
		/// receive path check it.
		/// </summary>
		public bool IsActivated { get; private set; }
		/// <summary>
		/// True only while Channel_Received is inside a Dispatcher call, so the gate's own handlers
		/// drop the message it is delivering instead of sending it straight back.
		/// </summary>
		private bool isDispatching = false;
		/// <summary>
		/// Requests sent out through the channel and awaiting a reply, keyed by the token written
		/// into their Filter.
		/// </summary>
		private Dictionary<TokenFilter, RequestEntry> tokenToEntry = new Dictionary<TokenFilter, RequestEntry>();
		/// <summary>
		/// Requests received from the channel and dispatched locally, awaiting the local reply to
		/// send back.
		/// </summary>
		private Dictionary<RequestBase, RequestEntry> reqToEntry = new Dictionary<RequestBase, RequestEntry>();
		private List<RequestEntry> entryPool = new List<RequestEntry>(10);
		/// <summary>
		/// Tokens for outgoing requests; reseeded on every Activate.
		/// </summary>
		private TokenFilterBag tokenBag = new TokenFilterBag(0);		// OutRequest용

		//----------------------------------------------------------------

		public class Activated : MessageBase
		{
			public bool Success;
			public IChannel Channel;
		}

		public class Deactivating : MessageBase
		{
			public IChannel Channel;
		}

		//----------------------------------------------------------------

		public bool Initialize(MessageProtocol protocol, MessageDirection dir)
		{
            // Both is rejected because CounterDirection must be a single opposite; ToClient gives
            // ToServer and any other value gives ToClient.
            if (dir == MessageDirection.Both)
            {
                Debug.LogError("ChannelGate.Activate(): dir can't be Both.");
                return false;
            }

            Protocol = protocol;
            Direction = dir;
            CounterDirection = (Direction == MessageDirection.ToClient) ? MessageDirection.ToServer : MessageDirection.ToClient;

			return true;
		}

		//----------------------------------------------------------------

		public void Activate(IChannel channel)
		{
			// Activation needs a live channel; on failure nothing changes and no Activated message
			// is sent.
			if (!channel.IsConnected)
			{
				Debug.LogError("ChannelGate.Activate(): Channel is closed: " + channel.Name);
				return;
			}

			Channel = channel;
			IsActivated = false;
			isDispatching = false;
			// The seed depends on the side: 0 for ToClient and int.MinValue for ToServer.
			tokenBag.SetSeed((Direction == MessageDirection.ToClient) ? 0 : int.MinValue);
			// Leftover entries from an earlier activation go back to the pool before new handlers
			// can add entries. The handshake starts last, so handlers and the Received hook are in
			// place when the answer arrives.
			ClearRemainedRequest();
			RegisterProtocolHandler();
			InitiateVersionCheck();
		}

		//----------------------------------------------------------------

		public void Deactivate()
		{
			// Deactivating goes out first, while Channel is still set, and outstanding outgoing
			// requests are answered before handlers are removed. Channel is cleared last because
			// every earlier step reads Channel.Name.
			new Deactivating { Channel = Channel }.Dispatch(Channel.Name);
			ResponseToChannelRequest();
			UnregisterProtocolHandler();
			ClearRemainedRequest();
			isDispatching = false;
			IsActivated = false;
			Channel = null;
		}

        //----------------------------------------------------------------

        private void ClearRemainedRequest()
		{
			// Outgoing-request tokens return to this gate's tokenBag, while tokens of received
			// requests return to ChannelMaster through DespawnReplyginEntry.
			foreach (var i in tokenToEntry)
			{
				DespawnRequestingEntry(i.Value);
			}

			tokenToEntry.Clear();

			foreach (var i in reqToEntry)
			{
				DespawnReplyginEntry(i.Value);
			}

			reqToEntry.Clear();
		}

        #region Callback

        //==================================================================
        // Activate관련
        //==================================================================

        private void RegisterProtocolHandler()
		{
			// Channel로부터 받는 메시지
			foreach (var i in Protocol.IdToEntry)
			{
				var entry = i.Value;
				var type = entry.Type;
				// Filter.Override is replaced by the channel's name, so the handler sees only
				// messages dispatched under that name; other filters are used as given.
				var filter = (entry.Filter != null && entry.Filter.Equals(Filter.Override)) ? Channel.Name : entry.Filter;

				if (!entry.IsRequest)
				{
					// Plain messages are forwarded by MessageHandler whatever their direction.
					GameSystem.Dispatcher.Register(type, new System.Action<MessageCore>(MessageHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);    // 무조건 보낸다
				}
				else
				{
					// Direction is tested as bit flags. Requests this side may send get
					// RequestHandler; requests the other side may send get ReplyHandler for the
					// local answers.
					if ((Direction & entry.Direction) != 0)
					{
						GameSystem.Dispatcher.Register(type, new System.Action<MessageCore>(RequestHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);	// Request만 쏜다
					}

					if ((CounterDirection & entry.Direction) != 0)
					{
						GameSystem.Dispatcher.Register(type, new System.Action<MessageCore>(ReplyHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply);			// Reply만 쏜다
					}
				}
			}

			// When ChannelMaster reports this channel's name as unregistered, the gate deactivates
			// itself.
			GameSystem.Dispatcher.Register(typeof(ChannelMaster.Unregistered), new System.Action<ChannelMaster.Unregistered>(ClosedMessageHandler), Channel.Name, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);  // 채널에서 지울 때 받는다

			// 채널로부터 받는 메시지
			Channel.Received += Channel_Received;
		}

		//------------------------------------------------------------------

		private void UnregisterProtocolHandler()
		{
			Channel.Received -= Channel_Received;
			// Unregistration passes the same arguments as registration, including the recomputed
			// filter, so it has to run while Channel is still set.
			GameSystem.Dispatcher.Unregister(typeof(ChannelMaster.Unregistered), new System.Action<ChannelMaster.Unregistered>(ClosedMessageHandler), Channel.Name, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);

			foreach (var i in Protocol.IdToEntry)
			{
				var entry = i.Value;
				var type = entry.Type;
				var filter = (entry.Filter != null && entry.Filter.Equals(Filter.Override)) ? Channel.Name : entry.Filter;

				if (!entry.IsRequest)
				{
					GameSystem.Dispatcher.Unregister(type, new System.Action<MessageCore>(MessageHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);	
				}
				else
				{
					if ((Direction & entry.Direction) != 0)
					{
						GameSystem.Dispatcher.Unregister(type, new System.Action<MessageCore>(RequestHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);
					}

					if ((CounterDirection & entry.Direction) != 0)
					{
						GameSystem.Dispatcher.Unregister(type, new System.Action<MessageCore>(ReplyHandler), filter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply);
					}
				}
			}
		}

		//------------------------------------------------------------------
		// Dispatcher에서 메시지를 받아 패킷화

		private void MessageHandler(MessageCore msg)
		{
			// 디스패치 중에 보내지는 Message는 무시
			if (isDispatching)
			{
				return;
			}

			if (!IsActivated)
			{
				return;
			}

			// ToPacket gives null for types outside the protocol; the message is then logged and
			// dropped.
			var packet = Protocol.ToPacket(msg);

			if (packet == null)
			{
				Debug.LogError("ChannelGate.MessageHandler(): Fail to make packet: " + msg.GetType().Name);
				return;
			}

			Channel.Send(packet);
		}

		//------------------------------------------------------------------
		// Channel에서 닫혀서 Dispatcher로부터 받은 메시지 처리

		private void ClosedMessageHandler(ChannelMaster.Unregistered msg)
		{
			Deactivate();
		}

		//------------------------------------------------------------------
		// 보낼 Request메시지 처리: Filter 바꾸어서 보낸 것 기록하고 전송

		private void RequestHandler(MessageCore msg)
		{
			// 디스패치 중에 보내지는 Message는 무시
			if (isDispatching)
			{
				return;
			}

			if (!IsActivated)
			{
				return;
			}

			var req = msg as RequestBase;

			// request를 등록하고
			var entry = SpawnRequestingEntry(req);
			// The entry is recorded before sending, so a reply arriving on the channel can be
			// matched in Channel_Received.
			tokenToEntry.Add(entry.Token, entry);

			// 패킷으로 변환
			req.Filter = entry.Token;
			// req.Filter now holds the token. The remote gate stores it as OriginalFilter and puts
			// it back on its reply, and the original filter waits in the entry until then.
			var packet = Protocol.ToPacket(req);

			if (packet == null)
			{
				Debug.LogError("ChannelGate.RequestHandler(): Fail to make packet: " + req.GetType().Name);
				return;
			}

			// 밀어넣는다
			Channel.Send(packet);
		}

		//------------------------------------------------------------------
		// 보낼 Reply메시지 처리: Request의 Channel용 필터 원복

		private void ReplyHandler(MessageCore msg)
		{
			// 디스패치 중에 보내지는 Message는 무시
			if (isDispatching)
			{
				return;
			}

			if (!IsActivated)
			{
				return;
			}

			var req = msg as RequestBase;

			// Channel에서 받은 Request가 맞는지 확인
			var entry = reqToEntry.GetOrDefault(req);

			if (entry == null)
			{
				Debug.LogError("ChannelGate.ReplyHandler(): Unknown Request: " + req.GetType().Name);
				return;
			}

			// 원복
			req.Filter = entry.OriginalFilter;

			// 패킷으로 변환
			var packet = Protocol.ToPacket(req);

			if (packet == null)
			{
				Debug.LogError("ChannelGate.RequestHandler(): Fail to make packet: " + req.GetType().Name);
				return;
			}

			// 밀어넣는다
			Channel.Send(packet);

			// 이제 등록 삭제
			reqToEntry.Remove(req);
			// The entry is released only after the packet is sent; its token, taken from the
			// incoming filter, goes back to ChannelMaster.
			DespawnReplyginEntry(entry);
		}

		//------------------------------------------------------------------
		// Channel로부터 온 메시지 처리

		private void Channel_Received(Packet packet)
		{
			// Unknown ids and failed deserialization give null, and the packet is ignored.
			var msg = Protocol.ToMessage(packet);

			if (msg == null)
			{
				return;
			}

			// 여기서 핸드쉐이킹 메시지면 별도로 처리하고 리턴
			if (!IsActivated)
			{
				// Before activation every message is treated as part of the handshake.
				ResponseVersionCheck(msg);
				return;
			}

			// 수신 Message의 필터는 field에 연결하고, 원래게 오버라이드인 것만 Channel.Name

			var filter = Protocol.IsOverrideFilter(msg.GetType()) ? Channel.Name : msg.Filter;

			// Request가 아닌 경우는 단순 처리
			var req = msg as RequestBase;

			// Plain messages are dispatched with isDispatching set, so this gate's MessageHandler,
			// registered for the same type and filter, ignores them. The filter is the channel's
			// name for override types and the message's own filter otherwise.
			if (req == null)
			{
				isDispatching = true;
				GameSystem.Dispatcher.Dispatch(null, msg as MessageBase, filter);
				isDispatching = false;
				return;
			}

			// Request인 경우는 Reply인지 확인하여 복원 처리
			RequestEntry entry;
			var token = req.Filter as TokenFilter;

			// A TokenFilter found in tokenToEntry marks the answer to a request this gate sent.
			// The original filter is restored, the waiting requester gets the reply, and the entry
			// is released. Example: a request sent with token T comes back carrying T, so
			// tokenToEntry[T] is found.
			if (token != null)
			{
				entry = tokenToEntry.GetOrDefault(token);

				if (entry != null)
				{
					// 원복
					req.Filter = entry.OriginalFilter;

					// Request의 Reply처리
					isDispatching = true;
					GameSystem.Dispatcher.Reply(req);
					isDispatching = false;

					// 삭제
					tokenToEntry.Remove(entry.Token);
					DespawnRequestingEntry(entry);
					return;
				}
			}

			// 아닌 경우 Request로 보내지만, 추적 처리 
			entry = SpawnReplyingEntry(req);
			reqToEntry.Add(entry.Req, entry);

			isDispatching = true;
			GameSystem.Dispatcher.Request(entry.Req, this, filter);
			isDispatching = false;
		}

		//==================================================================
		// Activate 중 begin/end

		private void InitiateVersionCheck()
		{
			// Only the ToClient side starts the handshake, by sending its protocol's Version; the
			// ToServer side waits for it in ResponseVersionCheck.
			if (Direction == MessageDirection.ToClient)
			{
				var versionMsg = Protocol.GetVersionMessage();
				var packet = Protocol.ToPacket(versionMsg);
				Channel.Send(packet);
			}
		}

		//------------------------------------------------------------------

		private void ResponseVersionCheck(MessageCore msg)
		{
			// 서버인 경우 IVersion만 받아들인다.
			if (Direction == MessageDirection.ToServer)
			{
				// The ToServer side accepts only a Version first, and anything else fails
				// activation. It sends its VersionResponse before finishing, so the peer learns
				// the result even on rejection.
				var versionMsg = msg as MessageProtocol.Version;
				if (versionMsg == null)
				{
					FinishVersionCheck(false);
					return;
				}

				var responseMsg = Protocol.GetVersionResponseMessage(versionMsg);
				var packet = Protocol.ToPacket(responseMsg);
				Channel.Send(packet);
				FinishVersionCheck(responseMsg.Accepted);
			}
			// 클라인 경우 IVersionResponse만 받아들인다.
			else if (Direction == MessageDirection.ToClient)
			{
				// The ToClient side accepts only a VersionResponse and adopts its Accepted flag.
				var responseMsg = msg as MessageProtocol.VersionResponse;
				if (responseMsg == null)
				{
					FinishVersionCheck(false);
					return;
				}

				FinishVersionCheck(responseMsg.Accepted);
			}
		}

		//------------------------------------------------------------------

		private void FinishVersionCheck(bool success)
		{
			// IsActivated is set before Activated is dispatched, so listeners already see the
			// final state; a failed handshake also closes the channel.
			IsActivated = success;

			new Activated { Success = success, Channel = Channel }.Dispatch(Channel.Name);

			if (!success)
			{
				Channel.Close(true);
			}
		}

		//==================================================================
		// Deactivate 중 남은 Request 응답

		private void ResponseToChannelRequest()
		{
			// Each request still waiting on the remote side is answered locally, marked as
			// channel-closed and with its pre-token filter restored. Entries whose Req is null are
			// skipped.
			foreach (var i in tokenToEntry)
			{
				var entry = i.Value;
				var req = entry.Req;

				if (req == null)
				{
					continue;
				}

				req.SetChannelClosed();
				req.Filter = entry.OriginalFilter;
				req.Reply();
			}
		}

		#endregion

		#region Entry pool

		//------------------------------------------------------------------

		private RequestEntry SpawnRequestingEntry(RequestBase req)
		{
			// Reuses the most recently pooled entry when there is one, and takes a fresh token for
			// each outgoing request.
			var entry = (entryPool.Count > 0) ? entryPool.RemoveLast() : new RequestEntry();
			entry.Req = req;
			entry.OriginalFilter = req.Filter;
			entry.Token = tokenBag.SpawnNew();
			return entry;
		}

		//------------------------------------------------------------------

		private void DespawnRequestingEntry(RequestEntry entry)
		{
			tokenBag.Despawn(entry.Token);
			entry.Req = null;
			entry.OriginalFilter = null;
			entry.Token = null;
			entryPool.Add(entry);
		}

		//------------------------------------------------------------------

		private RequestEntry SpawnReplyingEntry(RequestBase req)
		{
			var entry = (entryPool.Count > 0) ? entryPool.RemoveLast() : new RequestEntry();
			entry.Req = req;
			entry.OriginalFilter = req.Filter;
			// Token is the incoming filter when that is a TokenFilter, and null otherwise.
			entry.Token = req.Filter as TokenFilter;	// 중복시 null
			return entry;
		}

		//------------------------------------------------------------------

		private void DespawnReplyginEntry(RequestEntry entry)
		{
			// Returns the recorded token to ChannelMaster's shared bag, not to this gate's
			// tokenBag.
			GameSystem.ChannelMaster.DespawnToken(entry.Token);		// 기록한 거 Despawn
			entry.Req = null;
			entry.OriginalFilter = null;
			entry.Token = null;
			entryPool.Add(entry);
		}

		#endregion
	}
}
