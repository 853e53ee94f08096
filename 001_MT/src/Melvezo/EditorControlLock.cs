/*
 * Offers static calls that show, hide or toggle the single EditorControlLock in the loaded
 * objects. The instance is found on first use, including inactive objects, and then cached.
 */
using System.Linq;
using UnityEngine;


namespace Melvezo
{
	[ExecuteInEditMode]
	[AddComponentMenu("SUF/Editor/EditorControlLock")]
	public class EditorControlLock : MonoBehaviour
	{
		static private EditorControlLock instance;

		static private EditorControlLock Instance
		{
			// SingleOrDefault throws if more than one instance exists. A null result is not
			// cached, so the search repeats on every access until an instance appears.
			get { return instance != null ? instance : (instance = Resources.FindObjectsOfTypeAll<EditorControlLock>().SingleOrDefault()); }
		}

		static public void Activate(bool active)
		{
			if (Instance == null)
			{
				return;
			}

			Instance.SetActive(active);
		}

		static public void ToggleActive()
		{
			if (Instance == null)
			{
				return;
			}

			// Toggles from activeSelf of the instance's GameObject, which is its own flag rather
			// than its state in the hierarchy.
			Instance.SetActive(!Instance.gameObject.activeSelf);
		}

		public GameObject HierarchySelection;
		public Camera SceneViewCamera;
		static private bool isInitialized;

		private EditorControlLock self;
		private GameObject selfGameObj;
	}
}
