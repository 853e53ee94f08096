/*
 * Byte size units (1024 and 1024²) and float square roots of 2 and 3.
 */
namespace Melvezo
{
	public class Constant
	{
		public const int KILO			= 1024;
		public const int MEGA			= 1048576;
		
		public const float ROOT_2	= 1.41421356f;
		public const float ROOT_3	= 1.7320508f;
	}
}
