namespace Melvezo
{
	// How AniGif capture margins are given: Relative 0.0 ~ 1.0 of the screen, Absolute in pixels.
	public enum GifCaptureMode
	{
		Relative,
		Absolute,
	}
}
