/*
 * Connects game code to a SilvervineServerEngine connection. Open builds the login arguments and
 * starts the connection, and Update pumps its I/O. The engine reports progress through the
 * IConnectionCallback methods, which move the state machine and dispatch Opened, Closed,
 * RepairStarted and Repaired events. For each type in the protocol, handlers are registered on the
 * game dispatcher so that outgoing messages, requests and replies are written with an id prefix
 * and queued to the server. Incoming frames are decoded by that id and re-dispatched locally. The
 * ChannelTracker pairs requests with their replies in both directions. A protocol must be set
 * through SetProtocol before Open is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SilvervineServerEngine;
using UnityEngine;

namespace Melvezo
{
    public class SSEModule : Module, IConnectionCallback
    {
        // for ResultEnvelope
        public const string SERVER_PROTOCOL_VER = "ServerProtocolVersion";

        /// <summary>
        /// Turns the PrintLog trace lines on or off. Error and warning logs ignore this flag.
        /// </summary>
        public bool UseModuleLog = false;
        /// <summary>
        /// Engine log messages below this level are dropped in DebugLog.
        /// </summary>
        public SilvervineServerEngine.LogLevel SseLogLevel = SilvervineServerEngine.LogLevel.Warning;
        
        /// <summary>
        /// Pairs requests with replies in both directions. Its Id is also stamped on messages that
        /// arrive from the server.
        /// </summary>
        private ChannelTracker tracker = new ChannelTracker();
        /// <summary>
        /// Null until Open. After a server-side close it can stay set while the state is Closed,
        /// until the next Open or unregister disposes it.
        /// </summary>
        private Connection connection;

        private SSEProtocol protocol;
        /// <summary>
        /// Send rewinds and reuses this stream and writer for every message. They exist only while
        /// a protocol is set.
        /// </summary>
        private MemoryStream stream;
        private BinaryWriter writer;

        /// <summary>
        /// Reused for every raw frame when no protocol is set, so no new event object is allocated
        /// per frame.
        /// </summary>
        private MessageReceived receivedMsg = new MessageReceived();
        
        
        //---------- Logic thread ------------------//
        public enum ConnectionState
        {
            Closed,
            Opening,
            Opened,
            Repairing,
            Disconnected,
            Disposed
        }

        public enum State
        {
            Closed,
            Opening,
            Opened,
            Repairing
        }

        /// <summary>
        /// The first group covers client-side and login outcomes, the second is mapped from
        /// HandshakeResultCode, and the third from KickReason.
        /// </summary>
        public enum CloseReason
        {
            ByClient,
            SSELoginFailed,
            VersionLow,
            VersionHigh,

            ConnectionFailed,
            ConnectionTimeout,
            ServerDeniedInHandshaking,
            UnknownInHandshaking,
            Unknown,

            NoSuchSession,
            WrongSessionSecret,
            LoginFailed,
            ProtocolMismatch,
            ReplacedByAnotherSocket,

            ByLogic,
            UnhandledException,
            ServerShuttingDown,
            Maintenance,
        }
        
        //----- Gettter / Setter ------//

        public ConnectionState CurrentConnectionState { get; private set; }
        /// <summary>
        /// Written only by SetConnectionState, always together with CurrentConnectionState.
        /// </summary>
        public State CurrentState { get; private set; }

        public bool IsClosed { get { return CurrentState == State.Closed; } }
        public bool IsOpening { get { return CurrentState == State.Opening; } }
        public bool IsOpened { get { return CurrentState == State.Opened; } }
        public bool IsRepairing { get { return CurrentState == State.Repairing; } }

        /// <summary>
        /// Set by a successful handshake or repair and reset to 0 in DoClose.
        /// </summary>
        public long SessionId { get; private set; }

        //----------- override ModuleBase -------------------//

        public override void OnRegistered()
        {
            tracker.Initialize();
            // Sets both state properties to Closed, so Open is accepted straight away.
            SetConnectionState(ConnectionState.Closed);
        }

        public override void Update()
        {
            if (connection != null)
                connection.PerformIO();
        }
        
        public override void OnUnregistering()
        {
            // Close runs first so that Closed is dispatched and pending requests are answered
            // before the handlers are removed. DisposeConnection then catches a connection left
            // behind by a server-side close, which Close skips because the state is already
            // Closed.
            Close();
            SetProtocol(null);
            DisposeConnection();
            tracker.Cleanup();
        }

        //----------------- public -------------------------//

        public void SetProtocol(SSEProtocol protocol_)
        {
            // The old protocol's handlers are removed before the field is replaced, because
            // UnregisterProtocol walks whatever protocol is currently set.
            UnregisterProtocol();
            protocol = protocol_;
            RegisterProtocol();
            
            if (protocol != null)
            {
                // create stream & writer for this protocol.
                stream = new MemoryStream();
                writer = new BinaryWriter(stream);
            }
            else
            {
                // destroy stream & writer
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }

                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }

        }

        /// <summary>
        /// Throws if no protocol is set. If the module is not closed, Open only logs an error and
        /// returns.
        /// </summary>
        public void Open(string serverEndpoint, Dictionary<string, string> loginParams = null)
        {
            PrintLog("SSEModule.Open(): " + serverEndpoint);

            if (protocol == null)
                throw new Exception("No protocol setuped.");

            if (!IsClosed)
            {
                Debug.LogError("SSEModule.Open(): Connection exists. Call Close() first.");
                return;
            }

            ConnectionArgument arg = new ConnectionArgument();
            arg.GameName = protocol.GameName;
            arg.ServerEndpoint = serverEndpoint;
            // The caller's dictionary is copied, so adding the version key never changes it. The
            // version key overwrites any caller value under the same key.
            arg.LoginParameters = loginParams != null ? new Dictionary<string, string>(loginParams) : new Dictionary<string, string>();
            arg.LoginParameters[SSEProtocol.CLIENT_PROTOCOL_VERSION_KEY] = protocol.Version;

            // Disposes any connection left over from an earlier server-side close before creating
            // the new one.
            DisposeConnection();
            connection = new Connection(arg, this);
            connection.Start();
            // The state stays Opening until the login byte arrives in
            // ReceivedGameLogicMessageFromServer, even after the handshake succeeds.
            SetConnectionState(ConnectionState.Opening);
        }

        public void Close()
        {
            // Does nothing when already closed, so a server-side close is not followed by a second
            // Closed event.
            if (IsClosed)
                return;

            DisposeConnection();
            DoClose(ConnectionState.Closed, CloseReason.ByClient);
        }

        /// <summary>
        /// Queues the bytes exactly as given, with no id prefix. It is also allowed while Repairing
        /// and returns false in every other state.
        /// </summary>
        public bool Send(byte[] buf)
        {
            if (!IsOpened && !IsRepairing)
                return false;

            connection.EnqueueGameLogicMessageToServer(buf);
            return true;
        }

        //----------- Engine call back -----------------//

        void IConnectionCallback.DebugLog(SilvervineServerEngine.LogLevel lv, string msg)
        {
            // The cast relies on the numeric order of LogLevel. Only the Debug, Info and Warning
            // cases below produce output.
            if ((int) lv < (int) SseLogLevel)
                return;

            DateTime time = DateTime.Now;
            switch (lv)
            {
                case SilvervineServerEngine.LogLevel.Debug:
                case SilvervineServerEngine.LogLevel.Info:
                    Debug.Log("[SSE] " + time.ToLongTimeString() + ": " + lv + ": " + msg);
                    break;

                case SilvervineServerEngine.LogLevel.Warning:
                    Debug.LogWarning("[SSE] " + time.ToLongTimeString() + ": " + msg);
                    break;
            }
        }

        void IConnectionCallback.HandshakeSucceeded(long sessionId)
        {
            PrintLog("SSEModule.HandshakeSucceeded(): " + sessionId);
            // Only stores the id. Opened is dispatched later, when the login byte arrives.
            SessionId = sessionId;
        }

        void IConnectionCallback.HandshakeFailed(HandshakeResultCode code)
        {
            PrintLog("SSEModule.HandshakeFailed(): " + code);
            // Closes with Disposed but leaves the connection object set. The next Open or
            // OnUnregistering disposes it.
            DoClose(ConnectionState.Disposed, ToCloseReason(code));
        }

        void IConnectionCallback.ReceivedGameLogicMessageFromServer(ArraySegment<byte> data)
        {
            // during opening...
            if (IsOpening)
            {
                // While opening, the first frame must be exactly the single login byte. Any other
                // frame closes the connection with SSELoginFailed.
                if (IsSSELoginCompleted(data))
                {
                    PrintLog("SSE Login completed.");
                    SwitchToOpened();
                }
                else
                {
                    Debug.LogError("SSEModule.ReceivedGameLogicMessageFromServer(): SSE Login failed!");
                    DoClose(ConnectionState.Disposed, CloseReason.SSELoginFailed);
                }
                return;
            }

            if (protocol == null)
            {
                // Data is cleared after dispatch so the shared event object no longer refers to
                // this frame's array between calls.
                receivedMsg.Data = data;
                receivedMsg.Dispatch();
                receivedMsg.Data = default(ArraySegment<byte>);
            }
            else
            {
                Dispatch(data);
            }
        }

        void IConnectionCallback.KickedByServer(KickReason kickReason, Dictionary<string, string> details)
        {
            // DumpString and the Result lookup both read details directly.
            Debug.LogWarning("SSEModule.KickedByServer(): " + kickReason + " / " + details.DumpString());
            CloseReason reason = ToCloseReason(kickReason);

            // ゲームバージョンクラスを上げてほしいという情報
            if (kickReason == KickReason.ByApplication)
            {
                // The literal equals SSEProtocol.RESULT_KEY. Any other result value keeps the
                // ByLogic mapping.
                string result = details.GetOrDefault ("Result");
                switch (result)
                {
                    case SSEProtocol.RESULT_PROTOCOL_VERSION_LOW:
                        reason = CloseReason.VersionLow;
                        break;

                    case SSEProtocol.RESULT_PROTOCOL_VERSION_HIGH:
                        reason = CloseReason.VersionHigh;
                        break;
                }
            }

            // The kick details are passed through to the Closed event.
            DoClose(ConnectionState.Disposed, reason, details);
        }

        void IConnectionCallback.SessionRepairStarted()
        {
            PrintLog("SSEModule.SessionRepairStarted()");
            // While Repairing, raw Send still works. Typed messages are dropped with an error, and
            // typed requests are answered at once as channel-closed, because both handlers require
            // Opened.
            SetConnectionState(ConnectionState.Repairing);

            new RepairStarted().Dispatch();
        }

        void IConnectionCallback.SessionRepairSucceeded(long newSessionId)
        {
            PrintLog("SSEModule.SessionRepairSucceeded(): ");
            SessionId = newSessionId;
            // Goes straight to Opened without waiting for a login byte, and dispatches Repaired
            // instead of Opened.
            SetConnectionState(ConnectionState.Opened);

            new Repaired().DispatchResult(true);
        }

        void IConnectionCallback.SessionRepairFailed(HandshakeResultCode code)
        {
            Debug.LogWarning("SSEModule.SessionRepairFailed(): " + code);

            var ev = new Repaired();
            // Repaired(false) is dispatched before Closed, so listeners see the failed repair
            // first.
            ev.DispatchResult(false);

            DoClose (ConnectionState.Disconnected, ToCloseReason (code));
        }

        //------------- internal -----------------//

        private void MessageHandler(MessageCore msg)
        {
            // tag 필터링. 로컬 루프에서는 무시하기 때문에..
            if (tracker.IsTracking(msg))
                return;

            // The direction bits come from the protocol registry. A type without the ToServer bit
            // is logged and never sent.
            Type type = msg.GetType();
            if (!HasDirection(type, MessageDirection.ToServer))
            {
                Debug.LogError("SSEModule.MessageHandler(): Can't send ToClient message to server: " + type);
                return;
            }

            if (!IsOpened)
            {
                Debug.LogError("SSEModule.MessageHandler(): Not opened yet: " + type);
                return;
            }

            Send(type, msg);
        }

        /// <summary>
        /// Registered only for protocol types that are not MessageBase subclasses, which is why the
        /// cast to RequestBase is expected to hold.
        /// </summary>
        private void RequestHandler(MessageCore msg)
        {
            RequestBase req = msg as RequestBase;
            if (tracker.IsTracking(req))
                return;

            Type type = req.GetType();
            if (!HasDirection(type, MessageDirection.ToServer))
            {
                Debug.LogError("SSEModule.RequestHandler(): Can't send ToClient request to server: " + type);
                return;
            }

            if (!IsOpened)
            {
                Debug.LogError("SSEModule.MessageHandler(): Not opened yet: " + type);
                // Replies at once with a channel-closed mark so the caller's reply path still runs
                // instead of waiting forever.
                req.SetChannelClosed();
                req.Reply();
                return;
            }

            // Tracking starts before sending so DispatchReply can match the server's reply through
            // EndInTracking.
            tracker.BeginInTracking(req);
            Send(type, req);
        }

        /// <summary>
        /// Forwards only replies to requests that came from the server. Those were tracked by
        /// BeginOutTracking in DispatchRequest, and every other reply is left to run locally.
        /// </summary>
        private void ReplyHandler(MessageCore msg)
        {
            RequestBase rep = msg as RequestBase;
            if (!tracker.IsTracking(rep))
                return;

            Type type = rep.GetType();
            if (!HasDirection(type, MessageDirection.ToClient))
            {
                Debug.LogError("SSEModule.ReplyHandler(): Can't send ToServer reply to server: " + type);
                return;
            }

            if (!IsOpened)
            {
                Debug.LogWarning("SSEModule.ReplyHandler(): Connection closed. Can't reply: " + type);
                return;
            }

            // Removes the tracked request. A second reply to the same request fails here and is
            // not sent.
            if (!tracker.EndOutTracking(rep))
            {
                Debug.LogError("SSEModule.ReplyHandler(): No such request before: " + rep);
                return;
            }

            Send(type, rep);
        }

        private void DisposeConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Cases for Disconnected and Disposed share the Closed state with a client-side close.
        /// Only CurrentConnectionState tells them apart.
        /// </summary>
        private void SetConnectionState(ConnectionState s)
        {
            CurrentConnectionState = s;

            switch (s)
            {
                case ConnectionState.Opening:
                    CurrentState = State.Opening;
                    break;
                case ConnectionState.Opened:
                    CurrentState = State.Opened;
                    break;
                case ConnectionState.Repairing:
                    CurrentState = State.Repairing;
                    break;
                case ConnectionState.Closed:
                case ConnectionState.Disconnected:
                case ConnectionState.Disposed:
                    CurrentState = State.Closed;
                    break;
            }

        }

        private bool IsSSELoginCompleted(ArraySegment<byte> data)
        {
            // The Count check keeps the index within the segment. For example, a segment with
            // Count 1 holding 'B' passes, and any segment with Count 2 fails.
            return data.Count == 1 && data.Array[data.Offset] == SSEProtocol.SSE_LOGIN_COMPLETED;
        }

        private void SwitchToOpened()
        {
            SetConnectionState(ConnectionState.Opened);

            var ev = new Opened ();
            // Carries the id stored by HandshakeSucceeded and an empty Details dictionary.
            ev.SessionId = SessionId;
            ev.Details = new Dictionary<string, string>();
            ev.Dispatch();
        }

        private CloseReason ToCloseReason(HandshakeResultCode code)
        {
            switch (code)
            {
                case HandshakeResultCode.ConnectionFailed:
                    return CloseReason.ConnectionFailed;
                case HandshakeResultCode.Timeout:
                    return CloseReason.ConnectionTimeout;
                case HandshakeResultCode.ServerDeny:
                    return CloseReason.ServerDeniedInHandshaking;
                case HandshakeResultCode.ClientUnknown:
                case HandshakeResultCode.ServerUnknown:
                // ClientUnknown, ServerUnknown and any unlisted code all map to
                // UnknownInHandshaking.
                default:
                    return CloseReason.UnknownInHandshaking;
            }
        }

        private CloseReason ToCloseReason(KickReason reason)
        {
            switch (reason)
            {
                case KickReason.NoSuchSession:
                    return CloseReason.NoSuchSession;
                case KickReason.WrongSessionSecret:
                    return CloseReason.WrongSessionSecret;
                case KickReason.LoginFailed:
                    return CloseReason.LoginFailed;
                case KickReason.ClosedProtocol:
                    return CloseReason.ProtocolMismatch;
                case KickReason.ReplacedByAnotherSocket:
                    return CloseReason.ReplacedByAnotherSocket;
                case KickReason.ByApplication:
                    return CloseReason.ByLogic;
                case KickReason.UnhandledException:
                    return CloseReason.UnhandledException;
                case KickReason.ServerShuttingDown:
                    return CloseReason.ServerShuttingDown;
                case KickReason.StartMaintenance:
                    return CloseReason.Maintenance;
                case KickReason.ClientUnknown:
                default:
                    return CloseReason.Unknown;
            }
        }

        private void DoClose(ConnectionState conState, CloseReason reason, Dictionary<string, string> details = null)
        {
            // SessionId is reset before the Closed event, so handlers already read 0.
            SessionId = 0;

            SetConnectionState(conState);

            NotifyClosed(reason, details);
        }

        /// <summary>
        /// MessageBase subclasses get MessageHandler. Other types get RequestHandler when they have
        /// the ToServer bit and ReplyHandler when they have the ToClient bit, so a type can receive
        /// both.
        /// </summary>
        void RegisterProtocol()
        {
            if (protocol == null)
                return;

            foreach (var kv in protocol.TypeToInfo)
            {
                Type type = kv.Key;

                // MessageBase
                if (type.IsSubclassOf(typeof (MessageBase)))
                {
                    GameSystem.Dispatcher.Register(type, new Action<MessageCore>(MessageHandler));
                    continue;
                }

                var info = kv.Value;

                // Request in case of ToServer
                if (MessageDirectionUtil.HasToServer(info.Direction))
                    GameSystem.Dispatcher.Register(type, new Action<MessageCore>(RequestHandler), null, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);

                // Reply in case of ToClient
                if (MessageDirectionUtil.HasToClient(info.Direction))
                    GameSystem.Dispatcher.Register(type, new Action<MessageCore>(ReplyHandler), owner:this, kind:DispatchKind.Reply);
            }
        }

        void UnregisterProtocol()
        {
            if (protocol == null)
                return;

            foreach (var kv in protocol.TypeToInfo)
            {
                Type type = kv.Key;

                // MessageBase
                if (type.IsSubclassOf(typeof (MessageBase)))
                {
                    // Unregister repeats the exact Register arguments. New delegates built from
                    // the same instance method compare equal, so the handlers added in
                    // RegisterProtocol are matched.
                    GameSystem.Dispatcher.Unregister(type, new Action<MessageCore>(MessageHandler));
                    continue;
                }

                var info = kv.Value;

                // Request in case of ToServer
                if (MessageDirectionUtil.HasToServer(info.Direction))
                    GameSystem.Dispatcher.Unregister(type, new Action<MessageCore>(RequestHandler), null, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);

                // Reply in case of ToClient
                if (MessageDirectionUtil.HasToClient(info.Direction))
                    GameSystem.Dispatcher.Unregister(type, new Action<MessageCore>(ReplyHandler), owner:this, kind:DispatchKind.Reply);
            }
        }

        MessageCore Deserialize(ArraySegment<byte> seg)
        {
            using (MemoryStream stream = new MemoryStream(seg.Array, seg.Offset, seg.Count))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The frame format is a 4-byte id written by BinaryWriter, followed by the
                // serializer's body, the same layout Send writes. An unknown id drops the whole
                // frame.
                int id = reader.ReadInt32();
                Type type = protocol.ToType(id);
                if (type == null)
                {
                    Debug.LogError("SSEModule.Deserialize(): Protocol invalid. No such packetId: " + id);
                    return null;
                }

                var message = GameSystem.MessageSerializer.DeserializeProperly(reader, type);

                if (message == null)
                    Debug.LogError("SSEModule.Dispatch(): Deserializing failed: " + id + " / " + type.Name + " / " + seg.Count);

                return message;
            }
        }

        void Dispatch(ArraySegment<byte> seg)
        {
            MessageCore msg = Deserialize(seg);
            if (msg == null)
                return;

            MessageBase one = msg as MessageBase;
            if (one != null)
            {
                // The stamp marks the message as coming from the server. MessageHandler checks it
                // and returns early, so the message is not sent back.
                one.FlagTrackerId = tracker.Id;
                one.Dispatch();
                return;
            }

            RequestBase reqrep = msg as RequestBase;
            if (reqrep == null)
            {
                Debug.LogError("SSEModule.Dispatch(): Invalid message type: " + msg.GetType());
                return;
            }

            // A RequestBase from the server is either a new request for this client or a reply to
            // one this client sent. FlagKind selects which.
            if (reqrep.FlagKind == DispatchKind.Request)
                DispatchRequest(reqrep);
            else
                DispatchReply(reqrep);
        }

        void DispatchRequest(RequestBase req)
        {
            // check
            if (!HasDirection(req.GetType(), MessageDirection.ToClient))
            {
                Debug.LogError("SSEModule.DispatchReply(): ToServer message requested from server: " + req.GetType());
                return;
            }

            // run
            tracker.BeginOutTracking(req);
            req.Request(this);
        }

        void DispatchReply(RequestBase req)
        {
            // check
            var type = req.GetType();
            if (!HasDirection(type, MessageDirection.ToServer))
            {
                Debug.LogError("SSEModule.DispatchReply(): ToClient message replied from server: " + type);
                return;
            }

            // Finds and removes the request that RequestHandler tracked. Replies that do not match
            // are logged and dropped.
            RequestBase original = tracker.EndInTracking(req);
            if (original == null)
            {
                Debug.LogError("SSEModule.DispatchReply(): No matched request: " + req.GetType() + " / " + req.FlagRequestId);
                return;
            }

            // The server's reply fields are merged into the caller's original object, so the
            // caller reads the results from the instance it sent.
            GameSystem.MessageSerializer.MergeRequestReply(original, req);

            // run
            original.Reply();
        }

        void NotifyClosed(CloseReason reason, Dictionary<string, string> details = null)
        {
            var cl = new Closed();
            cl.Reason = reason;
            cl.Details = details ?? new Dictionary<string, string>();
            // The Closed event goes out first. Then requests still waiting for the server are
            // answered as channel-closed.
            cl.Dispatch();

            tracker.ReplyInRequestsByChannelClosed();
        }
        
        bool HasDirection(Type type, MessageDirection dir)
        {
            MessageDirection d = protocol.ToDirection(type);
            // This is a bitwise flag test, so a type passes when its registered direction shares
            // any bit with dir.
            return (d & dir) != 0;
        }
        
        void Send(Type type, MessageCore msg)
        {
            int id = protocol.ToId(type);
            // Setting Position does not shorten the stream, so only bytes up to Position are
            // copied below. GetBuffer returns the whole underlying array, which can hold bytes
            // from earlier, longer messages. For example, a 4-byte id plus a 10-byte body leaves
            // Position at 14, and exactly 14 bytes are sent.
            stream.Position = 0;
            writer.Write(id);

            if (!GameSystem.MessageSerializer.SerializeProperly(writer, msg))
            {
                Debug.LogError("SSEModule.Send(): Serializing failed: " + type);
                // On a serialize failure nothing is queued.
                return;
            }

            byte[] buf = new byte[stream.Position];
            Buffer.BlockCopy(stream.GetBuffer(), 0, buf, 0, (int)stream.Position);

            connection.EnqueueGameLogicMessageToServer(buf);
        }

        private void PrintLog(string str)
        {
            if(UseModuleLog == true)
                Debug.Log(str);
        }



        /// <summary>
        /// Dispatched once the login byte arrives. A successful repair dispatches Repaired instead.
        /// </summary>
        public class Opened : MessageBase
        {
            public long SessionId;
            public Dictionary<string, string> Details;
        }

        /// <summary>
        /// Used only when no protocol is set, carrying the raw frame.
        /// </summary>
        public class MessageReceived : MessageBase
        {
            public ArraySegment<byte> Data;
        }
        
        /// <summary>
        /// Dispatched by every close path with the mapped reason and any kick details.
        /// </summary>
        public class Closed : MessageBase
        {
            public CloseReason Reason;
            public Dictionary<string, string> Details;
        }

        public class RepairStarted : MessageBase
        {
        }

        public class Repaired : SuccessMessageBase { }
        

    }
}
