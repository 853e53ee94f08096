namespace Melvezo
{
    /// Runs an action off the chore's stack, so that the action may cancel the chore; the chore goes on if it still runs.
    public abstract class ExitableInstrution : ChoreInstruction
    {
        protected ExitableInstrution() : base(ChoreInstructionType.Exitable) { }

        public void Execute()
        {
            OnExecute();
        }

        protected abstract void OnExecute();
    }
}
