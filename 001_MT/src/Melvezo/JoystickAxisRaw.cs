/*
 * Raw joystick axis identifiers; None is the sole declared member.
 */
namespace Melvezo
{
	public enum JoystickAxisRaw
	{
		None,
	}
}
