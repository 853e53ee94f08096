namespace Melvezo
{
    /// An entity updated by EntitySystem.UpdateInterface<T>().
    public interface IEntityUpdate
    {
        void Update();
    }
}
