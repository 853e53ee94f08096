namespace Melvezo
{
    /// What a chore yields to wait for something; the scheduler resumes the chore once IsTriggered.
    /// A sharable signal may be waited on by several chores and is not canceled with one of them.
    public abstract class ChoreSignal
    {
        private volatile bool triggered;

        public bool IsSharable { get; protected set; }

        public bool IsTriggered
        {
            get
            {
                if (!triggered) Poll();
                return triggered;
            }
        }

        protected void Trigger()
        {
            triggered = true;
        }

        /// Called when the waiting chore is canceled: stop listening.
        public virtual void Cancel()
        {
        }

        /// Checked while not triggered, for signals that watch a state rather than get a callback.
        protected virtual void Poll()
        {
        }
    }
}
