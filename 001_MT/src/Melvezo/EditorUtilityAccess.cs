using UnityEngine;

namespace Melvezo {
	// A helper class to wrap UnityEditor.EditorUtility.
	// Since UnityEditor.dll can NOT reference to the game module,
	// we need to wrap functions and reference from the game module.
	public static class EditorUtilityAccess {
		// Make the script dirty, and changes can be saved from here on.
		public static void SetDirty( Object target ) { return; }
	}
}
