// Stand-in for Google Mobile Ads (ad network service, not rebuilt): delivers the ads' events on the main thread one frame after the call, as the network answers later, from a hidden MonoBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	internal sealed class AdCallbacks : MonoBehaviour
	{
		private static AdCallbacks instance;
		private readonly List<Action> pending = new List<Action>();

		internal static void Later(Action action)
		{
			if (instance == null)
			{
				var go = new GameObject("[GoogleMobileAds]");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<AdCallbacks>();
			}
			instance.pending.Add(action);
		}

		private void Update()
		{
			var actions = pending.ToArray();
			pending.Clear();
			foreach (var action in actions)
				action();
		}
	}
}
