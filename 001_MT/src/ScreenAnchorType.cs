/// <summary>
/// Three anchor choices, numbered 0 to 2.
/// </summary>
public enum ScreenAnchorType
{
	Disable,
	Screen,
	SafeArea,
}
