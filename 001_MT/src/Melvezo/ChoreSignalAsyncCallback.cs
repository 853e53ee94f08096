using System;

namespace Melvezo
{
    /// Passed as the AsyncCallback of a BeginXxx call; triggered (from any thread) when it completes.
    public class ChoreSignalAsyncCallback : ChoreSignal
    {
        public IAsyncResult Result { get; private set; }

        public ChoreSignalAsyncCallback()
        {
            IsSharable = true;
        }

        private void Callback(IAsyncResult result)
        {
            Result = result;
            Trigger();
        }

        public static implicit operator AsyncCallback(ChoreSignalAsyncCallback signal)
        {
            return signal.Callback;
        }
    }
}
