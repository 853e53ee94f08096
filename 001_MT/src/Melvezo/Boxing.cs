namespace Melvezo
{
    /// A value of T kept in a reference; also a type tag for overloads (Deserialize(reader, (Boxing<T>)null)).
    public class Boxing<T>
    {
        public T Value;
    }
}
