using System;

namespace Melvezo
{
    /// Sends the request and is triggered by its reply (at once when nobody takes the request).
    public class ChoreSignalReply<T> : ChoreSignal where T : RequestBase
    {
        public T Req { get; private set; }

        public ChoreSignalReply(T req, object filter)
        {
            Req = req;
            var dispatcher = Cord.GetCurrentDispatcher();
            if (!dispatcher.Request(req, (Action<T>)OnReply, filter)) Trigger();
        }

        private void OnReply(T req)
        {
            Trigger();
        }
    }
}
