/*
 * Folds every loaded non-active scene with no root objects into the active scene; GetHandle simply
 * returns the scene's hash code.
 */
using UnityEngine.SceneManagement;

namespace Melvezo {
	public static class SceneExtMethod {
		public static int GetHandle( this Scene s ) { return s.GetHashCode(); }
	}

	public static class SceneManagerEx {
		public static void RemoveEmptyScenes() {
			Scene activeScene = SceneManager.GetActiveScene();

			for ( int i = 0; i < SceneManager.sceneCount; ++ i ) { 
				Scene scene = SceneManager.GetSceneAt( i );

				// Example: with scenes [active, empty, B], merging index 1 moves B to index 1.
				if ( scene != activeScene && scene.rootCount == 0 ) {
					SceneManager.MergeScenes( scene, activeScene );
					
					// NOTE: Since the scenecount will changed, the number should be modified
					-- i;
				}
			}
		}
	}
}
