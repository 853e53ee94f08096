namespace Melvezo
{
    /// What EntityPool needs of a pooled entity whatever its Setup arguments.
    public interface IResettableEntityBase
    {
        /// <summary>
        /// Takes no arguments, so the pool can reset any entity without knowing its Setup
        /// parameters.
        /// </summary>
        void Cleanup();
    }
}
