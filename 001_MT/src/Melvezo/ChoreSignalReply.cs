/*
 * Sends the request through the current dispatcher with its own reply handler and triggers when
 * the reply arrives.
 */
using System;

namespace Melvezo
{
    /// Sends the request and is triggered by its reply (at once when nobody takes the request).
    public class ChoreSignalReply<T> : ChoreSignal where T : RequestBase
    {
        private readonly Dispatcher dispatcher;

        public T Req { get; private set; }

        public ChoreSignalReply(T req, object filter)
        {
            Req = req;
            dispatcher = Cord.GetCurrentDispatcher();
            // A false result triggers at once, so a chore waiting on an unhandled request is not
            // left waiting.
            if (!dispatcher.Request(req, (Action<T>)OnReply, filter)) Trigger();
        }

        private void OnReply(T req)
        {
            Trigger();
        }

        public override void Cancel()
        {
            // Undoes the reply registration with the request as filter and a default-priority
            // descriptor.
            if (!IsTriggered) dispatcher.Unregister(Req.GetType(), (Action<T>)OnReply, Req, HandlerDesc.From(HandlerPriority.Default, ChoreScheme.MultipleManaged, DispatchKind.Reply, true));
            base.Cancel();
        }
    }
}
