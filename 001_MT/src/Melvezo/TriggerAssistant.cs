/*
 * Forwards 3D and 2D trigger enter, stay and exit callbacks as messages through the base class's
 * Deliver. Each message carries this GameObject and the other collider. Delivery happens only when
 * a receiver is set, e.g. through SetReceiver, or when DispatchingAlways is on. Every message type
 * has one static instance shared by all TriggerAssistant objects. Its fields are filled just
 * before delivery and nulled just after.
 */
using System.Linq.Expressions;
using UnityEngine;




namespace Melvezo
{
	[AddComponentMenu("SUF/Assistant/TriggerAssistant")]
	public class TriggerAssistant : UnityAssistantBase
	{
		private GameObject gameObj;

		protected override void Awake()
		{
			base.Awake();
			// Cached once so the trigger callbacks do not read gameObject on every event.
			gameObj = gameObject;
		}

		void OnTriggerEnter(Collider other)
		{
			enterMsg.GameObject = gameObj;
			enterMsg.Collider = other;
			// Deliver may send nothing and return false. The fields are cleared in either case, so
			// a receiver must copy any data it needs during the call.
			Deliver(enterMsg);
			enterMsg.Collider = null;
			enterMsg.GameObject = null;
		}

		void OnTriggerStay(Collider other)
		{
			stayMsg.GameObject = gameObj;
			stayMsg.Collider = other;
			Deliver(stayMsg);
			stayMsg.Collider = null;
			stayMsg.GameObject = null;
		}

		void OnTriggerExit(Collider other)
		{
			exitMsg.GameObject = gameObj;
			exitMsg.Collider = other;
			Deliver(exitMsg);
			exitMsg.Collider = null;
			exitMsg.GameObject = null;
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			enter2dMsg.GameObject = gameObj;
			enter2dMsg.Collider = other;
			Deliver(enter2dMsg);
			enter2dMsg.Collider = null;
			enter2dMsg.GameObject = null;
		}

		void OnTriggerStay2D(Collider2D other)
		{
			stay2dMsg.GameObject = gameObj;
			stay2dMsg.Collider = other;
			Deliver(stay2dMsg);
			stay2dMsg.Collider = null;
			stay2dMsg.GameObject = null;
		}

		void OnTriggerExit2D(Collider2D other)
		{
			exit2dMsg.GameObject = gameObj;
			exit2dMsg.Collider = other;
			Deliver(exit2dMsg);
			exit2dMsg.Collider = null;
			exit2dMsg.GameObject = null;
		}

		/// <summary>
		/// Only the TriggerAssistant on the same GameObject is changed, and false is returned when
		/// none exists.
		/// </summary>
		public static bool SetReceiver(GameObject gameObj, object receiver)
		{
			return SetReceiver<TriggerAssistant>(gameObj.transform, receiver);
		}

		public static bool SetReceiver(Component compo, object receiver)
		{
			return SetReceiver<TriggerAssistant>(compo, receiver);
		}

		/// <summary>
		/// Shared by all instances, so reentrant trigger events on other objects would overwrite
		/// the same message.
		/// </summary>
		static private Enter enterMsg = new Enter();
		static private Exit exitMsg = new Exit();
		static private Stay stayMsg = new Stay();
		static private Enter2D enter2dMsg = new Enter2D();
		static private Exit2D exit2dMsg = new Exit2D();
		static private Stay2D stay2dMsg = new Stay2D();

		/// <summary>
		/// MessageBase3D and MessageBase2D differ only in their collider type.
		/// </summary>
		public class MessageBase3D : MessageBase
		{
			public GameObject GameObject;
			public Collider Collider;
		}

		public class MessageBase2D : MessageBase
		{
			public GameObject GameObject;
			public Collider2D Collider;
		}


		/// <summary>
		/// Empty subclasses whose type identifies the trigger phase and dimension.
		/// </summary>
		public class Enter : MessageBase3D
		{
		}

		public class Exit : MessageBase3D
		{
		}

		public class Stay : MessageBase3D
		{
		}

		public class Enter2D : MessageBase2D
		{
		}

		public class Exit2D : MessageBase2D
		{
		}

		public class Stay2D : MessageBase2D
		{
		}

	}
}
