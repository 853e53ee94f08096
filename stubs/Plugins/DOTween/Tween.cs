// Stand-in for DOTween (Demigiant): Tween (time, loops, easing, completion) and Tweener, which moves a Vector3 value (or some of its axes) from where it is to an end value.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		InCubic,
		OutCubic
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public abstract class Tween
	{
		public TweenCallback onComplete;

		internal Ease ease = Ease.Linear;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal bool isRelative;
		private float elapsed;
		private bool started;

		internal bool IsKilled { get; private set; }

		// length of one loop
		internal abstract float Length { get; }

		internal abstract void Begin();

		// moves the tween to the eased position of one loop, 0..1
		internal abstract void Apply(float position);

		public float Duration(bool includeLoops = true)
		{
			if (!includeLoops)
				return Length;
			return loops < 0 ? float.PositiveInfinity : Length * loops;
		}

		public void Kill()
		{
			IsKilled = true;
		}

		internal void Advance(float deltaTime)
		{
			var total = Duration();
			Goto(elapsed + deltaTime);
			if (elapsed >= total && !IsKilled)
			{
				IsKilled = true;
				onComplete?.Invoke();
			}
		}

		// places the tween at a time from its start (loops included)
		internal void Goto(float time)
		{
			if (!started)
			{
				started = true;
				Begin();
			}
			var length = Length;
			var total = Duration();
			elapsed = Mathf.Min(Mathf.Max(time, 0f), total);
			if (length <= 0f)
			{
				Apply(1f);
				return;
			}
			var cycle = (int)(elapsed / length);
			var local = elapsed - cycle * length;
			if (elapsed >= total)
			{
				cycle = loops - 1;
				local = length;
			}
			var t = local / length;
			if (loopType == LoopType.Yoyo && cycle % 2 == 1)
				t = 1f - t;
			Apply(Evaluate(ease, t));
		}

		private static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.InCubic:
					return t * t * t;
				case Ease.OutCubic:
					var u = 1f - t;
					return 1f - u * u * u;
				default:
					return t;
			}
		}
	}

	public class Tweener : Tween
	{
		private readonly Func<Vector3> getter;
		private readonly Action<Vector3> setter;
		private readonly float length;
		private readonly int axes;
		private Vector3 startValue;
		private Vector3 endValue;

		// axes: bit 1 = x, 2 = y, 4 = z; the other axes keep their current value
		internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, int axes)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.length = duration;
			this.axes = axes;
		}

		internal override float Length => length;

		internal override void Begin()
		{
			startValue = getter();
			if (isRelative)
				endValue += startValue;
		}

		internal override void Apply(float position)
		{
			var value = getter();
			for (var i = 0; i < 3; ++i)
			{
				if ((axes & (1 << i)) != 0)
					value[i] = Mathf.LerpUnclamped(startValue[i], endValue[i], position);
			}
			setter(value);
		}
	}
}
