namespace Melvezo
{
	// Marks protocol classes; AssemblyCatalog.CreateDefaultProtocol() creates the one of the game.
	public interface ITagProtocol
	{
	}
}
