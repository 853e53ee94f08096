/*
 * Watches registered keyboard keys and network reachability on each update and broadcasts changes
 * through GameSystem.Dispatch. Key state is read from WindowsInput.WinInput, and the key-down and
 * key-up messages carry the KeyCode as their filter. Reachability is sampled once every
 * NetworkPollTime seconds of accumulated frame time. A message is sent only when the sample
 * differs from the last one. All three message objects are reused for every dispatch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public class InputModule : Module
	{
		private class KeyInfo
		{
			public KeyCode Code;
			public object Filter;
			public bool IsDown;
		}

		public class KeyDowned : MessageBase {}
		public class KeyUpped : MessageBase {}
		public class NetworkReachabilityChanged : MessageBase
		{
			public NetworkReachability Prev;
			public NetworkReachability Now;
			public bool Online;
		}


		public float NetworkPollTime = DEFAULT_NETWORK_POLLTIME;
		public bool EnableKeyInput = true;

		private const float DEFAULT_NETWORK_POLLTIME = 1f;


		private List<KeyInfo> keys = new List<KeyInfo>();
		private KeyDowned keyDownMsg = new KeyDowned();
		private KeyUpped keyUpMsg = new KeyUpped();
		/// <summary>
		/// One instance is reused, so Prev, Now and Online are overwritten on each change.
		/// </summary>
		private NetworkReachabilityChanged networkMsg = new NetworkReachabilityChanged();

		private float networkCheckTime = 0f;
		/// <summary>
		/// Starts at the enum's default value, so the first poll that sees any other state
		/// dispatches a change.
		/// </summary>
		private NetworkReachability prevReachability;


		public override void Update()
		{
			if (EnableKeyInput)
				CheckKeyInput();
			CheckNetworkReachability();
		}

		public static bool GetKey(KeyCode code)
		{
			return WindowsInput.WinInput.GetKey(code);
		}

		/// <summary>
		/// Registering a key that is already known does nothing, and returning this lets calls
		/// chain.
		/// </summary>
		public InputModule RegisterKey(KeyCode code)
		{
			KeyInfo key = FindKey(code);
			if (key != null)
				return this;

			key = new KeyInfo();
			key.Code = code;
			key.Filter = code;
			keys.Add(key);
			return this;
		}

		public bool UnregisterKey(KeyCode code)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				KeyInfo key = keys[i];
				if (key.Code == code)
				{
					keys.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		public bool IsDowned(KeyCode code)
		{
			KeyInfo key = FindKey(code);
			if (key == null)
				return false;
			return key.IsDown;
		}

		private void CheckKeyInput()
		{
			for (int i = 0; i < keys.Count; i++)
			{
				KeyInfo key = keys[i];
			
				if (!key.IsDown)
				{
					if (WindowsInput.WinInput.GetKey(key.Code))
					{
						key.IsDown = true;
						GameSystem.Dispatch(keyDownMsg, key.Filter);
					}
				}
			}

			for (int i = 0; i < keys.Count; i++)
			{
				KeyInfo key = keys[i];
			
				// A release counts when Unity reports a key-up this frame, or when WinInput no
				// longer reports a key that is marked down.
				if (Input.GetKeyUp(key.Code) || (key.IsDown && !WindowsInput.WinInput.GetKey(key.Code)))
				{
					key.IsDown = false;
					GameSystem.Dispatch(keyUpMsg, key.Filter);
				}
			}
		}

		private void CheckNetworkReachability()
		{
			// Example: with NetworkPollTime 1 and 0.4-second frames, the check runs on the third
			// frame (1.2), and the counter restarts at zero, dropping the 0.2 surplus.
			networkCheckTime += Time.deltaTime;
			if (networkCheckTime < NetworkPollTime)
				return;
			networkCheckTime = 0f;

			NetworkReachability reachability = Application.internetReachability;
			if (prevReachability != reachability)
			{
				networkMsg.Prev = prevReachability;
				networkMsg.Now = reachability;
				networkMsg.Online = (reachability != NetworkReachability.NotReachable);

				GameSystem.Dispatch(networkMsg);
				prevReachability = reachability;
			}	
		}

		private KeyInfo FindKey(KeyCode code)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				KeyInfo key = keys[i];
				if (key.Code == code)
					return key;
			}
			return null;
		}
	}
}
