/*
 * Each Cord's MessageBridge owns its inbound queue and its links to other Cords. Update drains the
 * queue once per loop pass: entries without a link go straight to the local dispatcher, and
 * entries tagged with a link go to that link's LinkCurator. Opening a link is a handshake between
 * two threads: both sides install the same Link object and exchange Prepared before Opened is
 * dispatched on each. Closing dispatches Closing locally and to the counterpart, which then
 * removes its own side.
 */
using System.Collections.Generic;

namespace Melvezo
{
    public class MessageBridge
    {
        public class ConnectCall : MessageBase
        {
            public Cord Client;
            public Cord Server;
            public MessageProtocol Protocol;
            public object ProtocolFilter;
        }

        public class DisconnectCall : MessageBase
        {
            public Cord Client;
            public Cord Server;
            public MessageProtocol Protocol;
            public object ProtocolFilter;
        }

        public class Opened : MessageBase
        {
            public Link Link;
        }

        public class Closing : MessageBase
        {
            public MessageBridge Sender;
            public Link Link;
        }

        public class Prepared : MessageBase
        {
            public Link Link;
        }

        public class Link
        {
            /// <summary>
            /// Both Cords share a single Link object: the ConnectCall handler creates it and
            /// Prepared carries it across. Link does not override Equals, so linkToCurator looks it
            /// up by reference, while FindIndex compares by value.
            /// </summary>
            public Cord Client;
            public Cord Server;
            public Cord Initiator;
            public MessageProtocol Protocol;
            public object ProtocolFilter;

            /// <summary>
            /// Assumes cord is the Client or the Server; any other Cord gets Client.
            /// </summary>
            public Cord GetCounterCord(Cord cord)
            {
                return Client == cord ? Server : Client;
            }
        }

        public MessageBridgeQueue Queue = new MessageBridgeQueue();

        Cord curCord;
        Dispatcher dispatcher;
        List<Link> links = new List<Link>();
        Dictionary<Link, LinkCurator> linkToCurator = new Dictionary<Link, LinkCurator>();
        /// <summary>
        /// Set by the StopCall handler. DispatchQueue stops its drain after the entry that set it.
        /// </summary>
        bool stopCommanded;

        public void Initialize(Cord cord)
        {
            Queue.Clear();
            curCord = cord;
            dispatcher = curCord.GetDispatcher();
            dispatcher.RegisterMethods(this);
        }

        public void Cleanup()
        {
            DisconnectAll();
            Queue.Clear();
            dispatcher.UnregisterMethods(this);
            dispatcher = null;
            curCord = null;
        }

        public void Update()
        {
            DispatchQueue();
        }

        /// <summary>
        /// Only queues a ConnectCall on this bridge's own queue. The link is set up when this
        /// Cord's thread drains it, with this Cord as Initiator.
        /// </summary>
        public void Connect(Link link)
        {
            var call = new ConnectCall();
            call.Client = link.Client;
            call.Server = link.Server;
            call.Protocol = link.Protocol;
            call.ProtocolFilter = link.ProtocolFilter;
            Queue.EnqueueDispatch(null, null, call);
        }

        public void Disconnect(Link link)
        {
            var call = new DisconnectCall();
            call.Client = link.Client;
            call.Server = link.Server;
            call.Protocol = link.Protocol;
            call.ProtocolFilter = link.ProtocolFilter;
            Queue.EnqueueDispatch(null, null, call);
        }

        [Handler]
        void Handler(ConnectCall call)
        {
            // Rejects a link from a Cord to itself and a link that does not involve this Cord. The
            // handler runs on this Cord's thread, so curCord becomes the initiator.
            if (call.Client == call.Server)
            {
                UnityEngine.Debug.LogError("MessageBridge.Handler(): Client and Server are same.");
                return;
            }

            if (call.Client != curCord && call.Server != curCord)
            {
                UnityEngine.Debug.LogError("MessageBridge.Handler(): One of client/server should be current cord.");
                return;
            }

            var link = new Link();
            link.Client = call.Client;
            link.Server = call.Server;
            link.Initiator = curCord;
            link.Protocol = call.Protocol;
            link.ProtocolFilter = call.ProtocolFilter;

            DoConnect(link);
        }

        [Handler]
        void Handler(DisconnectCall call)
        {
            // Initiator is left unset; IsSame ignores it, so this still matches the installed
            // link.
            var link = new Link();
            link.Client = call.Client;
            link.Server = call.Server;
            link.Protocol = call.Protocol;
            link.ProtocolFilter = call.ProtocolFilter;

            DoDisconnect(link);
        }

        [Handler]
        void Handler(Closing msg)
        {
            // NotifyClosing also dispatches Closing locally, so the bridge that started the close
            // sees its own message here and skips it.
            if (msg.Sender == this)
            {
                return;
            }

            var index = FindIndex(msg.Link);
            if (index == -1)
            {
                UnityEngine.Debug.LogError("MessageBridge.Handler(): No such link.");
                return;
            }

            DoDisconnect(links[index]);
        }

        // prepared on the Cord opposite cord that called Connect()
        // If this call is on the Cord made connection request, fire-up Opened message
        [Handler]
        void Handler(Prepared msg)
        {
            // On the initiator, the counterpart has already installed its half, so Opened is
            // dispatched here. On the other side this is the first Prepared, so the link is
            // installed here. That installation sends Prepared back and dispatches Opened locally.
            if (msg.Link.Initiator == curCord)
            {
                NotifyOpended(msg.Link);
            }
            else
            {
                DoConnect(msg.Link);
            }
        }

        [Handler]
        void Handler(Cord.StopCall msg)
        {
            stopCommanded = true;
        }

        int FindIndex(Link target)
        {
            for (var i = 0; i < links.Count; i++)
            {
                if (IsSame(links[i], target))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Compares Client, Server, Protocol and ProtocolFilter, but not Initiator. For example,
        /// the same Cords and protocol with filters null and "A" are different links.
        /// </summary>
        bool IsSame(Link lhs, Link rhs)
        {
            if (lhs.Client != rhs.Client)
            {
                return false;
            }

            if (lhs.Server != rhs.Server)
            {
                return false;
            }

            if (!lhs.Protocol.Equals(rhs.Protocol))
            {
                return false;
            }

            if (lhs.ProtocolFilter == null && rhs.ProtocolFilter == null)
            {
                return true;
            }

            if (!object.Equals(lhs.ProtocolFilter, rhs.ProtocolFilter))
            {
                return false;
            }

            return true;
        }

        void DisconnectAll()
        {
            // Each DoDisconnect on links[0] finds it at index 0 and removes it, so the loop ends
            // when the list is empty.
            while (0 < links.Count)
            {
                DoDisconnect(links[0]);
            }
        }

        bool DoConnect(Link link)
        {
            // A duplicate found by IsSame is logged and nothing is installed, so the handshake
            // stops on this side.
            if (FindIndex(link) != -1)
            {
                UnityEngine.Debug.LogError("MessageBridge.DoConnect(): Connection already exist: " + link.Client.Id + " / " + link.Client.Name + " / " + link.Server.Id + " / " + link.Server.Name + " / " + link.Initiator.Id + " / " + link.Initiator.Name + " / " + link.Protocol.GetType().Name + " / " + link.ProtocolFilter);
                return false;
            }

            InstallLink(link);

            var prepared = new Prepared();
            prepared.Link = link;

            // Prepared goes to the counterpart's queue with no link, so its bridge handles it as
            // an ordinary local message.
            DispatchToCounterCord(link, prepared);

            // Trace with A connecting to B. On A, DoConnect installs the link and sends Prepared;
            // A is the initiator, so there is no Opened yet. On B, Prepared leads here: B
            // installs, sends Prepared back and dispatches Opened. Back on A, Prepared dispatches
            // Opened.
            if (link.Initiator != curCord)
            {
                NotifyOpended(link); // Notify Opened to initiator Cord and Server Cord
            }

            return true;
        }

        void DispatchToCounterCord(Link link, MessageBase msg)
        {
            var counterCord = link.GetCounterCord(curCord);
            var counterQueue = counterCord.GetQueue();
            counterQueue.EnqueueDispatch(null, null, msg);
        }

        bool DoDisconnect(Link link)
        {
            var index = FindIndex(link);
            if (index == -1)
            {
                var initiatorId = link.Initiator != null ? link.Initiator.Id.ToString() : string.Empty;
                var initiatorName = link.Initiator != null ? link.Initiator.Name : string.Empty;
                UnityEngine.Debug.LogError("MessageBridge.DoDisconnect(): Connection already exist: " + link.Client.Id + " / " + link.Client.Name + " / " + link.Server.Id + " / " + link.Server.Name + " / " + initiatorId + " / " + initiatorName + " / " + link.Protocol.GetType().Name + " / " + link.ProtocolFilter);
                return false;
            }

            // Closing goes out while the curator is still installed. UninstallLink then cleans the
            // curator up, which answers its open requests before the link is dropped.
            NotifyClosing(link);
            UninstallLink(index);
            return true;
        }

        void NotifyOpended(Link link)
        {
            var msg = new Opened();
            msg.Link = link;
            msg.Dispatch();
        }

        void NotifyClosing(Link link)
        {
            var msg = new Closing();
            msg.Sender = this;
            msg.Link = link;
            msg.Dispatch();
            DispatchToCounterCord(link, msg);
        }

        void InstallLink(Link link)
        {
            var curator = new LinkCurator();
            curator.Initialize(link, curCord);
            links.Add(link);
            linkToCurator.Add(link, curator);
        }

        /// <summary>
        /// The curator is cleaned up before the link leaves both collections, and both are removed
        /// together so links and linkToCurator stay in step.
        /// </summary>
        void UninstallLink(int index)
        {
            var link = links[index];
            var curator = linkToCurator[link];
            curator.Cleanup();
            linkToCurator.Remove(link);
            links.RemoveAt(index);
        }

        void DispatchQueue()
        {
            // BeginDequeue hands over the entries and EndDequeue closes the drain; EndDequeue runs
            // even when the loop breaks early.
            var entries = Queue.BeginDequeue();
            for (var i = 0; i < entries.Count; i++)
            {
                var e = entries[i];
                if (e.Link == null)
                {
                    // Intra-cord communication
                    switch (e.Kind)
                    {
                    case DispatchKind.Request:
                        dispatcher.Request(e.Message as RequestBase, e.ReplyAs, e.Filter);
                        break;

                    case DispatchKind.Reply:
                        dispatcher.Reply(e.Message as RequestBase);
                        break;

                    case DispatchKind.Dispatch:
                        dispatcher.Dispatch(e.Receiver, e.Message as MessageBase, e.Filter);
                        break;
                    }
                }
                else
                {
                    // Inter-cord communication
                    var curator = linkToCurator.GetOrDefault(e.Link);
                    // The link is looked up by reference. An entry for a link already uninstalled
                    // is logged and skipped.
                    if (curator == null)
                    {
                        UnityEngine.Debug.LogError("MessageBridge.DispatchQueue(): No such link.");
                        continue;
                    }

                    curator.Dispatch(e);
                }

                // Checked after each entry, so a StopCall ends the drain right after itself, and
                // later entries are not dispatched in this call.
                if (stopCommanded)
                {
                    break;
                }
            }

            Queue.EndDequeue();
        }
    }
}
