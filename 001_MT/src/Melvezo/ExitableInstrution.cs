namespace Melvezo
{
    /// Runs a last action for the chore on the stack, then ends that chore (canceled).
    public abstract class ExitableInstrution : ChoreInstruction
    {
        protected ExitableInstrution() : base(ChoreInstructionType.Exitable) { }

        public void Execute()
        {
            var chore = Cord.Current.GetChoreScheduler().Current;
            OnExecute();
            if (chore != null && chore.IsExecuting) chore.Cancel();
        }

        protected abstract void OnExecute();
    }
}
