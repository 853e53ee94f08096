/*
 * Counts frames on each Update and, once at least a second has passed, stores the average rate.
 * For example, 61 frames in 1.02 s give about 59.8 fps, and FpsChanged is true for that one Update
 * only.
 */
using UnityEngine;

namespace Melvezo
{
	public class FpsModule : Module {
		public float ElapsedTime;
		public int Frames;
		public float Fps;
		public bool FpsChanged;

		private float lastMeasureTime;

		public FpsModule() {}
		public override void Update() {
			Frames++;
			float curTime = Time.realtimeSinceStartup;
			if(curTime - lastMeasureTime >= 1f) {
				ElapsedTime = curTime - lastMeasureTime;
				lastMeasureTime = curTime;
				Fps = (float)Frames / ElapsedTime;
				Frames = 0;
				FpsChanged = true;
			}
			else {
				FpsChanged = false;
			}
		}
	}
}
