/*
 * Removes its own GameObject on Awake by detaching it from its parent, deactivating it, then
 * destroying it.
 */
using UnityEngine;


namespace Melvezo
{
	[AddComponentMenu("SUF/EditModeOnlyComponent")]
	public class EditModeOnlyComponent : MonoBehaviour
	{
		void Awake()
		{
			gameObject.transform.parent = null;
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
}
