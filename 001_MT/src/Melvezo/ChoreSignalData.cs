namespace Melvezo
{
    /// Input: the chore waits until someone hands it a value (Chore.FetchInput).
    /// Output: the chore waits until someone takes its value (Chore.FetchOutput).
    public class ChoreSignalData<T> : ChoreSignal
    {
        public T Value { get; private set; }
        public bool IsInput { get; private set; }

        public ChoreSignalData()
        {
            IsInput = true;
        }

        public ChoreSignalData(T value)
        {
            IsInput = false;
            Value = value;
        }

        public bool FetchInput(T value)
        {
            if (!IsInput || IsTriggered) return false;
            Value = value;
            Trigger();
            return true;
        }

        public bool FetchOutput(out T value)
        {
            value = default(T);
            if (IsInput || IsTriggered) return false;
            value = Value;
            Trigger();
            return true;
        }
    }
}
