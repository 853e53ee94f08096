// Stand-in for UIWidgets (ilih): Progressbar, an integer Value out of Max; Animate moves Value to a target one step a frame.
using UnityEngine;

namespace UIWidgets
{
	public class Progressbar : MonoBehaviour
	{
		public int Max = 100;

		private int value;
		private int target;

		public int Value
		{
			get { return value; }
			set { this.value = Mathf.Clamp(value, 0, Max); }
		}

		public bool IsAnimationRun { get; private set; }

		public void Animate(int targetValue)
		{
			target = Mathf.Clamp(targetValue, 0, Max);
			IsAnimationRun = target != value;
		}

		private void Update()
		{
			if (!IsAnimationRun)
				return;
			value += target > value ? 1 : -1;
			IsAnimationRun = target != value;
		}
	}
}
