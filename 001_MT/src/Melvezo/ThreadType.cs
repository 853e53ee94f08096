/*
 * Thread kinds: Main, or Unknown as the zero default value.
 */
namespace Melvezo
{
	public enum ThreadType
	{
		Unknown,
		Main,
	}
}
