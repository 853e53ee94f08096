namespace Melvezo
{
    /// An entity set up again each time it is spawned from a pool (ResettableEntity, EntityPool).
    public interface IResettableEntity : IResettableEntityBase
    {
        void Setup();
    }

    public interface IResettableEntity<in T1> : IResettableEntityBase
    {
        void Setup(T1 arg1);
    }

    public interface IResettableEntity<in T1, in T2> : IResettableEntityBase
    {
        void Setup(T1 arg1, T2 arg2);
    }

    public interface IResettableEntity<in T1, in T2, in T3> : IResettableEntityBase
    {
        void Setup(T1 arg1, T2 arg2, T3 arg3);
    }
}
