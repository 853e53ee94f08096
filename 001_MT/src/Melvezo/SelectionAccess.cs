using UnityEngine;

namespace Melvezo {
	// A helper class to wrap UnityEditor.Selection.
	// Since UnityEditor.dll can NOT reference to the game module,
	// we need to wrap functions and reference from the game module.
	public static class SelectionAccess {
		// Checks whether the object was selected.
		public static bool Contains( Object obj ) { return false; }
	}
}
