namespace Melvezo
{
    /// How a handler that returns IEnumerator runs its chores (see ChoreHandler).
    public enum ChoreScheme
    {
        Single,
        SingleManaged,
        SingleReboot,
        SingleRebootManaged,
        Multiple,
        MultipleManaged,
        Thread,
    }
}
