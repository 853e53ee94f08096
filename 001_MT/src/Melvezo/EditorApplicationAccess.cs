namespace Melvezo {
	// A helper class to wrap UnityEditor.EditorApplication.
	// Since UnityEditor.dll can NOT reference to the game module,
	// we need to wrap functions and reference from the game module.
	public static class EditorApplicationAccess {
		// Gets a value indicating whether the editor is currently in play mode.
		public static bool IsPlaying { get { return true; } }

		// Gets a value indicating whether the editor is currently in edit mode.
		public static bool IsEditing { get { return false; } }

		// Pauses the editor.
		public static void Pause() { return; }
	}
}
