/*
 * An empty base type, plus holders for a typed ReturnValue and for a Success flag.
 */
namespace Melvezo
{
    public class ChoreArgs
    {
    }

    public class ChoreArgs<T> : ChoreArgs
    {
        public T ReturnValue;
    }

    public class SuccessChoreArgs : ChoreArgs
    {
        public bool Success;
    }
}
