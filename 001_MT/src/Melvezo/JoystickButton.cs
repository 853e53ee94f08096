/*
 * Joystick button identifiers; None is the only declared value.
 */
namespace Melvezo
{
	public enum JoystickButton
	{
		None,
	}
}
