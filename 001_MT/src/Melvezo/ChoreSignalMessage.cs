namespace Melvezo
{
    /// Triggered by the next message of type T.
    public class ChoreSignalMessage<T> : ChoreSignalMessages where T : MessageBase
    {
        public new T Message { get { return base.Message as T; } }
    }
}
