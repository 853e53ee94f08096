/*
 * Keeps the stage effect canvas active while registered, and rescales it at registration and on
 * each stage camera change so that it tracks the camera's orthographic size.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
	public class StageEffectCanvasController :
		Module
	{
		[SceneObject("UIRoot/StageEffectCanvas")]
		Canvas canvas = null;
		
		[Injection]
		StageCameraController stageCameraController = null;

		public int SortingOrder { get { return this.canvas.sortingOrder; } }



		public override void OnRegistered()
		{
			this.canvas.SetActive(true);

			this.UpdateScale();
		}

		public override void OnUnregistering()
		{
			this.canvas.SetActive(false);
		}



		[Handler]
		void Handler(StageCameraController.Changed msg)
		{
			this.UpdateScale();
		}

		/// <summary>
		/// Each axis scale is 1 / root scale / orthographic size. For example, a root scale of 0.01
		/// and a size of 5 give 1 / 0.01 / 5 = 20.
		/// </summary>
		void UpdateScale()
		{
			Vector3 curlossyScale = this.canvas.rootCanvas.transform.localScale;
			float orthographicSize = this.stageCameraController.Camera.orthographicSize;
			this.canvas.transform.localScale = new Vector3(1.0f / curlossyScale.x / orthographicSize, 1.0f / curlossyScale.y / orthographicSize, 1.0f / curlossyScale.z / orthographicSize);
		}
	}
}
