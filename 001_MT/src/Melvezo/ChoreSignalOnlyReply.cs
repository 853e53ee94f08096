/*
 * Listens for the reply to a request sent elsewhere. It registers a reply handler for type T,
 * filtered by the request's ReplyAs object or by the request itself when that is null, and
 * triggers on the reply.
 */
using System;

namespace Melvezo
{
    /// Triggered by the reply to a request someone else sends.
    public class ChoreSignalOnlyReply<T> : ChoreSignal where T : RequestBase
    {
        private readonly object replyAs;
        private readonly HandlerDesc desc;
        private readonly Dispatcher dispatcher;

        public ChoreSignalOnlyReply(T req, int priority)
        {
            replyAs = req.ReplyAs ?? req;
            desc = HandlerDesc.From(priority, ChoreScheme.MultipleManaged, DispatchKind.Reply, true);
            dispatcher = Cord.GetCurrentDispatcher();
            dispatcher.Register(typeof(T), (Action<T>)OnReply, replyAs, desc);
        }

        private void OnReply(T req)
        {
            Trigger();
        }

        public override void Cancel()
        {
            // Once triggered, no unregistration is done here.
            if (!IsTriggered) dispatcher.Unregister(typeof(T), (Action<T>)OnReply, replyAs, desc);
            base.Cancel();
        }
    }
}
