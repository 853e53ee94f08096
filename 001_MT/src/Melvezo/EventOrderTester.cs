/*
 * Logs one line naming the object and the callback each time Unity sends one of its lifecycle,
 * input, physics, rendering, gizmo, application, audio or animator messages. The console output
 * then shows the order in which these calls arrive.
 */
using UnityEngine;





namespace Melvezo
{
	public class EventOrderTester : MonoBehaviour
	{
		/// <summary>
		/// Copied in Awake because OnAudioFilterRead runs on the audio thread, where the Unity name
		/// property must not be read.
		/// </summary>
		string cachedName;

		void Awake()
		{
			cachedName = name;
			Print("Awake()");
		}

		void Start()
		{
			Print("Start()");
		}

		/// <summary>
		/// Reset is an editor call, made when the component is added or reset from the Inspector.
		/// </summary>
		void Reset()
		{
			Print("Reset()");
		}

		void OnEnable()
		{
			Print("OnEnable()");
		}

		void OnDisable()
		{
			Print("OnDisable(): ");
		}

		void OnDestroy()
		{
			Print("OnDestroy()");
		}

		/// <summary>
		/// Update, LateUpdate and FixedUpdate log on every frame or physics step, so the console
		/// fills quickly.
		/// </summary>
		void Update()
		{
			Print("Update()");
		}

		void LateUpdate()
		{
			Print("LateUpdate()");
		}

		void FixedUpdate()
		{
			Print("FixedUpdate()");
		}

		/// <summary>
		/// Mouse messages arrive only when this object has a Collider.
		/// </summary>
		void OnMouseEnter()
		{
			Print("OnMouseEnter()");
		}

		void OnMouseOver()
		{
			Print("OnMouseOver()");
		}

		void OnMouseExit()
		{
			Print("OnMouseExit()");
		}

		void OnMouseDown()
		{
			Print("OnMouseDown()");
		}

		void OnMouseUp()
		{
			Print("OnMouseUp()");
		}

		void OnMouseUpAsButton()
		{
			Print("OnMouseUpAsButton()");
		}

		void OnMouseDrag()
		{
			Print("OnMouseDrag()");
		}

		/// <summary>
		/// The parameterless form is accepted, so no Collision argument is received or logged.
		/// </summary>
		void OnCollisionEnter()
		{
			Print("OnCollisionEnter()");
		}

		void OnCollisionExit()
		{
			Print("OnCollisionExit()");
		}

		void OnCollisionStay()
		{
			Print("OnCollisionStay()");
		}

		void OnBecameVisible()
		{
			Print("OnBecameVisible()");
		}

		void OnBecameInvisible()
		{
			Print("OnBecameInvisible()");
		}

		/// <summary>
		/// OnPreCull, OnPreRender and OnPostRender are sent only to scripts on a Camera.
		/// </summary>
		void OnPreCull()
		{
			Print("OnPreCull()");
		}

		void OnPreRender()
		{
			Print("OnPreRender()");
		}

		void OnPostRender()
		{
			Print("OnPostRender()");
		}

		void OnRenderObject()
		{
			Print("OnRenderObject()");
		}

		void OnWillRenderObject()
		{
			Print("OnWillRenderObject()");
		}

		void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			Print("OnRenderImage()");
		}

		void OnDrawGizmosSelected()
		{
			Print("OnDrawGizmosSelected()");
		}

		/// <summary>
		/// Gizmo callbacks come from Scene view drawing in the editor, and OnDrawGizmos is also
		/// called outside play mode.
		/// </summary>
		void OnDrawGizmos()
		{
			Print("OnDrawGizmos()");
		}

		void OnApplicationPause(bool pauseStatus)
		{
			Print("OnApplicationPause()");
		}

		void OnApplicationFocus(bool hasFocus)
		{
			Print("OnApplicationFocus()");
		}

		void OnApplicationQuit()
		{
			Print("OnApplicationQuit()");
		}

		void OnAudioFilterRead(float[] data, int channels)
		{
			// Uses the cached name instead of Print, which reads name on the calling thread.
			Debug.Log(cachedName + ".OnAudioFilterRead()");
		}

		void OnAnimatorMove()
		{
			Print("OnAnimatorMove()");
		}

		void OnAnimatorIK(int layerIndex)
		{
			Print("OnAnimatorIK()");
		}

		void Print(string str)
		{
			Debug.Log(name + "." + str);
		}
	}
}
