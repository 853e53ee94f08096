// Stand-in for DOTween (Demigiant): the static entry point; a hidden MonoBehaviour advances every running tween each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public enum LogBehaviour
	{
		ErrorsOnly
	}

	public sealed class DOTweenInit
	{
		public DOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
		{
			DOTween.running.Capacity = Math.Max(DOTween.running.Count, tweenersCapacity + sequencesCapacity);
			return this;
		}
	}

	public static class DOTween
	{
		internal static readonly List<Tween> running = new List<Tween>();
		private static TweenRunner runner;

		/// <summary>
		/// In this stub the recycling, safe mode and log arguments are ignored, whereas DOTween
		/// applies them as its settings.
		/// </summary>
		public static DOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
		{
			EnsureRunner();
			return new DOTweenInit();
		}

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
		{
			return Add(new Tweener(getter, setter, endValue, duration, 7));
		}

		internal static T Add<T>(T tween) where T : Tween
		{
			EnsureRunner();
			running.Add(tween);
			return tween;
		}

		private static void EnsureRunner()
		{
			if (runner != null)
				return;
			var go = new GameObject("[DOTween]");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<TweenRunner>();
		}

		internal static void Step(float deltaTime)
		{
			foreach (var tween in running.ToArray())
			{
				if (tween.IsKilled)
					continue;
				tween.Advance(deltaTime);
			}
			running.RemoveAll(t => t.IsKilled);
		}
	}

	internal sealed class TweenRunner : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Step(Time.deltaTime);
		}
	}
}
