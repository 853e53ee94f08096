namespace Melvezo
{
	public static class IOSDeviceEx
	{
		// Keeps the file out of the iCloud backup (downloaded data can be fetched again); iOS only.
		public static void SetNoBackupFlag(string path)
		{
#if UNITY_IOS
			UnityEngine.iOS.Device.SetNoBackupFlag(path);
#endif
		}
	}
}
