using UnityEngine;

namespace Melvezo
{
	public static class ApplicationEx
	{
		// In the editor, outside play mode.
		public static bool IsEditingMode { get { return Application.isEditor && !Application.isPlaying; } }

		// Run without graphics (batch mode: a server or a headless run).
		public static bool IsHeadless { get { return Application.isBatchMode; } }

		public static bool IsInternetReachable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
	}
}
