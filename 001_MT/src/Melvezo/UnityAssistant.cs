/*
 * Static helpers that set or read the message receiver and event name on every UnityAssistantBase
 * component of one GameObject. They use one static buffer that is cleared after each call.
 * SetReceiver also calls MechanimStateAssistant.SetReceiver. GetReceiver falls back to a
 * MechanimStateAssistant behaviour on the object's Animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
	public class UnityAssistant
	{
		static private List<UnityAssistantBase> compoBuffer = new List<UnityAssistantBase>();

		public static bool SetReceiver(GameObject obj, object receiver)
		{
			return SetReceiver(obj.transform, receiver);
		}

		public static bool SetReceiver(Component compo, object receiver)
		{
			bool success = false;

			// GetComponents searches only this GameObject, not its children. The buffer is static,
			// so these calls must not nest or run on several threads.
			compo.GetComponents(compoBuffer);
			foreach (var com in compoBuffer)
			{
				com.MessageReceiver = receiver;
			}

			if (0 < compoBuffer.Count)
			{
				success = true;
			}

			compoBuffer.Clear();

			// The Mechanim call runs even when no assistant was found, and success becomes true if
			// either step succeeded.
			success |= MechanimStateAssistant.SetReceiver(compo, receiver);

			return success;
		}

		public static object GetReceiver(GameObject obj)
		{
			return GetReceiver(obj.transform);
		}

		public static object GetReceiver(Component compo)
		{
			object receiver = null;

			compo.GetComponents(compoBuffer);

			foreach (var com in compoBuffer)
			{
				// In component order, the first assistant with a receiver wins.
				if (com.MessageReceiver != null)
				{
					receiver = com.MessageReceiver;
					break;
				}
			}

			compoBuffer.Clear();

			if (receiver != null)
			{
				return receiver;
			}

			var anim = compo.GetComponent<Animator>();
			if (anim != null)
			{
				var assist = anim.GetBehaviour<MechanimStateAssistant>();
				if (assist != null)
				{
					// Only the first MechanimStateAssistant behaviour is checked, and its receiver
					// may still be null.
					return assist.MessageReceiver;
				}
			}

			return null;
		}

		public static bool SetEventName(GameObject obj, string eventName)
		{
			return SetEventName(obj.transform, eventName);
		}

		public static bool SetEventName(Component compo, string eventName)
		{
			bool success = false;

			compo.GetComponents(compoBuffer);
			foreach (var com in compoBuffer)
			{
				com.EventName = eventName;
			}

			// True whenever at least one assistant exists, even if eventName is null.
			if (0 < compoBuffer.Count)
			{
				success = true;
			}

			compoBuffer.Clear();

			return success;
		}
	}
}
