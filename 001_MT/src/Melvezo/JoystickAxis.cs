/*
 * Joystick axis identifiers; None is the only declared member.
 */
namespace Melvezo
{
	public enum JoystickAxis
	{
		None,
	}
}
