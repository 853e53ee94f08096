/*
 * Ties one side of a MessageBridge link to the local dispatcher; MessageBridge.InstallLink creates
 * one per link on each Cord. Handlers registered for the protocol's message types forward matching
 * local traffic into the counterpart Cord's queue, tagged with the link. Dispatch replays inbound
 * link entries on the local dispatcher. A ChannelTracker marks inbound traffic so it is not sent
 * straight back, and holds requests received over the link until their local reply returns.
 */
using System;

namespace Melvezo
{
    public class LinkCurator
    {
        MessageBridge.Link link;
        Cord curCord;
        MessageBridgeQueue counterQueue;
        Dispatcher dispatcher;
        ChannelTracker tracker = new ChannelTracker();

        public void Initialize(MessageBridge.Link link_, Cord curCord_)
        {
            link = link_;
            curCord = curCord_;
            // The queue of the Cord on the other end of the link. Every forward goes there, tagged
            // with link, so that Cord's bridge hands it to its own curator.
            var otherThread = link.GetCounterCord(curCord);
            counterQueue = otherThread.GetQueue();
            dispatcher = curCord.GetDispatcher();
            tracker.Initialize();
            Register();
        }

        public void Cleanup()
        {
            Unregister();
            tracker.ReplyOutRequestsByChannelClosed(counterQueue, link);
            tracker.Cleanup();
        }

        public void Dispatch(MessageBridgeQueue.Entry e)
        {
            if (e.Kind == DispatchKind.Dispatch)
            {
                var m = e.Message as MessageBase;
                // Stamped with this curator's tracker id before local dispatch. MessageHandler's
                // tracking check relies on this to keep the message from going back over the link.
                m.FlagTrackerId = tracker.Id;
                dispatcher.Dispatch(null, m, e.Filter);
            }
            else
            {
                var m = e.Message as RequestBase;
                if (e.Kind == DispatchKind.Request)
                {
                    // Tracked, then dispatched with this curator as replyAs. ReplyHandler is
                    // registered with this curator as its filter, so the local reply reaches it
                    // and goes back over the link.
                    tracker.BeginOutTracking(m);
                    dispatcher.Request(m, this, m.Filter);
                }
                else
                {
                    // A reply to a request this side forwarded earlier; it is completed on the
                    // local dispatcher for the original requester.
                    dispatcher.Reply(m);
                }
            }
        }

        void Register()
        {
            // clientDirection is this Cord's own role on the link, and serverDirection is the
            // other side's role. For example, on the client Cord a request entry whose Direction
            // includes Client gets RequestHandler, which sends such requests out. One that
            // includes Server gets ReplyHandler, which returns replies to requests arriving from
            // the server.
            var clientDirection = link.Client == curCord ? MessageDirection.Client : MessageDirection.Server;
            var serverDirection = clientDirection.ToOpposite();

            foreach (var pair in link.Protocol.IdToEntry)
            {
                var entry = pair.Value;
                var msgType = entry.Type;
                // Entries whose filter equals Filter.Override take the link's ProtocolFilter; all
                // others keep their own filter.
                var msgFilter = entry.Filter != null && entry.Filter.Equals(Filter.Override) ? link.ProtocolFilter : entry.Filter;

                if (!entry.IsRequest)
                {
                    //
                    // Dispatch
                    //
                    if ((clientDirection & entry.Direction) != 0)
                    {
                        dispatcher.Register(msgType, new Action<MessageCore>(MessageHandler), msgFilter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);
                    }

                    continue;
                }

                //
                // Request
                //
                if ((clientDirection & entry.Direction) != 0)
                {
                    // Receive Request
                    dispatcher.Register(msgType, new Action<MessageCore>(RequestHandler), msgFilter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);
                }

                if ((serverDirection & entry.Direction) != 0)
                {
                    // Receive Reply
                    dispatcher.Register(msgType, new Action<MessageCore>(ReplyHandler), this, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply);
                }
            }
        }

        /// <summary>
        /// Must mirror Register exactly: same types, filters, priority, scheme and kind. The fresh
        /// Action instances equal the registered ones under delegate equality, which compares
        /// target and method.
        /// </summary>
        void Unregister()
        {
            var clientDirection = link.Client == curCord ? MessageDirection.Client : MessageDirection.Server;
            var serverDirection = clientDirection.ToOpposite();

            foreach (var pair in link.Protocol.IdToEntry)
            {
                var entry = pair.Value;
                var msgType = entry.Type;
                var msgFilter = entry.Filter != null && entry.Filter.Equals(Filter.Override) ? link.ProtocolFilter : entry.Filter;

                if (!entry.IsRequest)
                {
                    //
                    // Dispatch
                    //
                    if ((clientDirection & entry.Direction) != 0)
                    {
                        dispatcher.Unregister(msgType, new Action<MessageCore>(MessageHandler), msgFilter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Dispatch);
                    }

                    continue;
                }

                //
                // Request
                //
                if ((clientDirection & entry.Direction) != 0)
                {
                    // Receive Request
                    dispatcher.Unregister(msgType, new Action<MessageCore>(RequestHandler), msgFilter, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Request);
                }

                if ((serverDirection & entry.Direction) != 0)
                {
                    // Receive Reply
                    dispatcher.Unregister(msgType, new Action<MessageCore>(ReplyHandler), this, HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply);
                }
            }
        }

        void MessageHandler(MessageCore msg)
        {
            if (!tracker.IsTracking(msg))
            {
                counterQueue.EnqueueDispatch(link, null, msg as MessageBase, msg.Filter);
            }
        }

        void RequestHandler(MessageCore msg)
        {
            var req = msg as RequestBase;
            // Only requests issued on this side are forwarded; ones that arrived over the link are
            // tracked and skipped.
            if (!tracker.IsTracking(req))
            {
                counterQueue.EnqueueRequest(link, req, req.ReplyAs, req.Filter);
            }
        }

        void ReplyHandler(MessageCore msg)
        {
            var req = msg as RequestBase;
            // Untracked replies belong to requests that did not arrive over this link, so they are
            // left alone here.
            if (tracker.IsTracking(req))
            {
                if (!tracker.EndOutTracking(req))
                {
                    UnityEngine.Debug.LogError("LinkCurator.ReplyHandler(): No such request before: " + req);
                    return;
                }

                counterQueue.EnqueueReply(link, req);
            }
        }
    }
}
