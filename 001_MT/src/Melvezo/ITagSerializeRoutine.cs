namespace Melvezo
{
	// Marks generated serialize-routine classes; Bootstrap hands them to the MessageSerializer.
	public interface ITagSerializeRoutine
	{
	}
}
