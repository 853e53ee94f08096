namespace Melvezo
{
	// Sets up a JoystickModule for the controller of each platform.
	// The game reads no joystick button or axis, so the configs map none: a real controller only gets the connected/disconnected check.
	public static class JoystickConfig
	{
		/// <summary>
		/// The three real-controller setups are identical; only InitDummy sets the flag the other
		/// way.
		/// </summary>
		public static void InitXboxController(JoystickModule joy)
		{
			joy.AutoCheckController = true;
		}

		public static void InitMfiGameController(JoystickModule joy)
		{
			joy.AutoCheckController = true;
		}

		public static void InitPs4Controller(JoystickModule joy)
		{
			joy.AutoCheckController = true;
		}

		// No controller on this platform: nothing is checked or mapped.
		public static void InitDummy(JoystickModule joy)
		{
			joy.AutoCheckController = false;
		}
	}
}
