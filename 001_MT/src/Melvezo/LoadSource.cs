namespace Melvezo
{
	// Where a downloaded file came from.
	public enum LoadSource
	{
		None,
		Web,
		LatestCache,
		OfflineCache,
	}
}
