namespace Melvezo
{
    /// No value: ChoreReturn<Null> carries only a control object.
    public sealed class Null
    {
        private Null()
        {
        }
    }
}
