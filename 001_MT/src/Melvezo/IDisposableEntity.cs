namespace Melvezo
{
    /// An entity initialized once and cleaned up for good (DisposableEntity).
    public interface IDisposableEntity
    {
        void Initialize();
    }

    public interface IDisposableEntity<T1>
    {
        void Initialize(T1 arg1);
    }

    public interface IDisposableEntity<T1, T2>
    {
        void Initialize(T1 arg1, T2 arg2);
    }

    public interface IDisposableEntity<T1, T2, T3>
    {
        void Initialize(T1 arg1, T2 arg2, T3 arg3);
    }
}
