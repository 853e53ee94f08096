/*
 * Base component that sends messages for its GameObject through a NodeForwarder, tagged with a
 * message filter string. The filter is built once in Start: "./" when a target node is found, then
 * the Prefix of each UIEventPrefix found upward toward that node, each followed by '/', and
 * finally EventName or the object's name. The Dispatch overloads fill a message, send it with a
 * null receiver, then clear it. Deliver sends to MessageReceiver, or without a receiver only when
 * DispatchingAlways is set.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;





namespace Melvezo
{
	public class UnityAssistantBase : MonoBehaviour
	{
		/// <summary>
		/// Shared by all instances. It is reset at the start of BuildMessageFilter and copied out
		/// with ToString before any later call can reuse it.
		/// </summary>
		static private StringBuilder s_sb = new StringBuilder();

		/// <summary>
		/// Unity does not serialize object fields, so the receiver exists only at runtime.
		/// </summary>
		[HideInInspector]
		public object MessageReceiver;

		[Tooltip("수신자가 없어도 메세지를 발생시킨다.")]
		public bool DispatchingAlways;

		[Tooltip("EventName에 상위 객체의 경로를 추가한다.")]
		public bool UseHierarchyPrefix = true;

		[Tooltip("아무 값도 지정하지 않으면 이 객체의 이름이 이벤트 필터가 된다. 객체의 이름 대신 다른 값을 사용하고 싶다면 직접 입력한다.")]
		public string EventName;

		[Tooltip("메세지 발송 로그를 남긴다.")]
		public bool DebugLog;

		protected string MessageFilter;
		protected NodeForwarder NodeForwarder = new NodeForwarder();

		public void PrintMessageFilter()
		{
			NodeForwarder.Setup(this);
			// The node is requested with useCached false before BuildMessageFilter reads it with
			// useCached true. The filter is only printed, and MessageFilter is not updated.
			NodeForwarder.GetTargetNode(useCached: false);

			Debug.Log("MessageFilter: " + BuildMessageFilter() + "\nFullPath: " + transform.GetFullName());
		}

		protected virtual void Awake()
		{
			NodeForwarder.Setup(this);
		}

		protected virtual void Start()
		{
			// Built in Start, after Awake has run Setup. Messages sent before Start carry a null
			// filter.
			MessageFilter = BuildMessageFilter();
		}

		protected virtual void OnDespawn()
		{
			// Dropping the reference stops Deliver from sending to the old receiver.
			MessageReceiver = null;
		}

		protected virtual void OnDestroy()
		{
			MessageReceiver = null;
		}

		protected string BuildMessageFilter()
		{
			s_sb.Length = 0;

			Transform targetNode = NodeForwarder.GetTargetNode(useCached: true);
			if (targetNode != null)
			{
				s_sb.Append("./");
			}

			if (UseHierarchyPrefix)
			{
				// Example: a target node, a UIEventPrefix "Menu" above a "Panel" prefix, an empty
				// EventName and an object named "OK" give "./Menu/Panel/OK".
				AddHierarchyPrefix(s_sb, transform, targetNode);
			}

			// eventName 우선, 없으면 gameObject의 이름을 붙인다.
			s_sb.Append(EventName.IsNullOrEmpty() ? gameObject.name : EventName);

			return s_sb.ToString();
		}

		protected void Dispatch(UIMessageBase msg)
		{
			if (DebugLog)
			{
				Debug.Log("Message Dispatched: " + msg.GetType().Name + " / " + MessageFilter);
			}

			// msg is typically a shared static instance. GameObject and Data are set only while it
			// is being sent.
			msg.GameObject = gameObject;
			// UI dispatches pass a null receiver, so MessageReceiver and DispatchingAlways do not
			// affect them.
			NodeForwarder.Dispatch(null, msg, MessageFilter);
			msg.GameObject = null;
		}

		protected void Dispatch(PointerMessageBase msg, PointerEventData data)
		{
			if (DebugLog)
			{
				Debug.Log("Message Dispatched: " + msg.GetType().Name + " / " + MessageFilter);
			}

			msg.GameObject = gameObject;
			msg.Data = data;
			NodeForwarder.Dispatch(null, msg, MessageFilter);
			msg.Data = null;
			msg.GameObject = null;
		}

		protected void Dispatch(DefaultMessageBase msg, BaseEventData data)
		{
			if (DebugLog)
			{
				Debug.Log("Message Dispatched: " + msg.GetType().Name + " / " + MessageFilter);
			}

			msg.GameObject = gameObject;
			msg.Data = data;
			NodeForwarder.Dispatch(null, msg, MessageFilter);
			msg.Data = null;
			msg.GameObject = null;
		}

		protected void Dispatch(AxisMessageBase msg, AxisEventData data)
		{
			if (DebugLog)
			{
				Debug.Log("Message Dispatched: " + msg.GetType().Name + " / " + MessageFilter);
			}

			msg.GameObject = gameObject;
			msg.Data = data;
			NodeForwarder.Dispatch(null, msg, MessageFilter);
			msg.Data = null;
			msg.GameObject = null;
		}

		protected bool Deliver(MessageBase msg)
		{
			if (DebugLog)
			{
				Debug.LogFormat("{0} dispatched: {1} / {2}", GetType().Name, msg.GetType().Name, MessageFilter);
			}

			// Returns NodeForwarder's result. With no receiver and DispatchingAlways off, nothing
			// is sent and false is returned.
			if (MessageReceiver != null)
			{
				return NodeForwarder.Dispatch(MessageReceiver, msg, MessageFilter);
			}
			else if (DispatchingAlways)
			{
				return NodeForwarder.Dispatch(null, msg, MessageFilter);
			}

			return false;
		}

		protected static bool SetReceiver<T>(Component compo, object receiver) where T : UnityAssistantBase
		{
			// Only the first T on the component's GameObject is changed; other T components keep
			// their receivers.
			var assistant = compo.GetComponent<T>();
			if (assistant == null)
			{
				return false;
			}

			assistant.MessageReceiver = receiver;

			return true;
		}

		private void AddHierarchyPrefix(StringBuilder sb, Transform tr, Transform searchTo)
		{
			var found = tr.FindUpward<UIEventPrefix>(searchTo);
			if (found != null)
			{
				// Recursing before appending puts the outermost prefix first.
				AddHierarchyPrefix(sb, found.transform, searchTo);
				sb.Append(found.Prefix);
				sb.Append('/');
			}
		}

		/// <summary>
		/// Each Data field type matches one Dispatch overload, which sets and clears it around the
		/// send.
		/// </summary>
		public class UIMessageBase : MessageBase
		{
			public GameObject GameObject;
		}

		public class PointerMessageBase : UIMessageBase
		{
			public PointerEventData Data;
		}

		public class DefaultMessageBase : UIMessageBase
		{
			public BaseEventData Data;
		}

		public class AxisMessageBase : UIMessageBase
		{
			public AxisEventData Data;
		}
	}
}
