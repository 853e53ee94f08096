/*
 * Lets a chore wait on another chore: it triggers on the first poll that finds that chore done,
 * canceled or null.
 */
namespace Melvezo
{
    /// Triggered once the chore is done or canceled.
    public class ChoreSignalChoreFinished : ChoreSignal
    {
        private readonly Chore chore;

        public ChoreSignalChoreFinished(Chore chore_)
        {
            IsSharable = true;
            chore = chore_;
        }

        protected override void Poll()
        {
            if (chore == null || chore.IsDone || chore.IsCanceled) Trigger();
        }
    }
}
