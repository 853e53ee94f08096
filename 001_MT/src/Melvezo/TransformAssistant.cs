/*
 * Turns Unity's transform and canvas change callbacks into messages, one message type per
 * callback, sent through the base class's Dispatch. That Dispatch always passes a null receiver
 * together with the filter built in Start, so MessageReceiver has no effect here.
 * DisallowMultipleComponent keeps each callback to a single message per GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;




namespace Melvezo
{
	[DisallowMultipleComponent]
	[AddComponentMenu("SUF/Assistant/TransformAssistant")]
	public class TransformAssistant : UnityAssistantBase
	{
		/// <summary>
		/// These static instances are reused by every TransformAssistant. GameObject is set only
		/// while a message is being sent, so receivers must not keep a message after handling it.
		/// </summary>
		static private BeforeTransformParentChanged beforeTransformParentChangedMsg = new BeforeTransformParentChanged();
		static private TransformParentChanged transformParentChangedMsg = new TransformParentChanged();
		static private TransformChildrenChanged transformChildrenChangedMsg = new TransformChildrenChanged();
		static private CanvasGroupChanged canvasGroupChangedMsg = new CanvasGroupChanged();
		static private CanvasHierarchyChanged canvasHierarchyChangedMsg = new CanvasHierarchyChanged();
		static private RectTransformDimensionsChanged rectTransformDimensionsChangedMsg = new RectTransformDimensionsChanged();
		static private RectTransformRemoved rectTransformRemovedMsg = new RectTransformRemoved();

		[UnityHandler]
		void OnBeforeTransformParentChanged()
		{
			Dispatch(beforeTransformParentChangedMsg);
		}

		[UnityHandler]
		void OnTransformParentChanged()
		{
			Dispatch(transformParentChangedMsg);
		}

		[UnityHandler]
		void OnTransformChildrenChanged()
		{
			Dispatch(transformChildrenChangedMsg);
		}

		[UnityHandler]
		void OnCanvasGroupChanged()
		{
			Dispatch(canvasGroupChangedMsg);
		}

		[UnityHandler]
		void OnCanvasHierarchyChanged()
		{
			Dispatch(canvasHierarchyChangedMsg);
		}

		[UnityHandler]
		void OnRectTransformDimensionsChange()
		{
			Dispatch(rectTransformDimensionsChangedMsg);
		}

		[UnityHandler]
		void OnRectTransformRemoved()
		{
			Dispatch(rectTransformRemovedMsg);
		}

		/// <summary>
		/// The subclasses are empty, and their type alone tells a receiver which change happened.
		/// </summary>
		public class BeforeTransformParentChanged : UIMessageBase
		{
		}

		public class TransformParentChanged : UIMessageBase
		{
		}

		public class TransformChildrenChanged : UIMessageBase
		{
		}

		public class CanvasGroupChanged : UIMessageBase
		{
		}

		public class CanvasHierarchyChanged : UIMessageBase
		{
		}

		public class RectTransformDimensionsChanged : UIMessageBase
		{
		}

		public class RectTransformRemoved : UIMessageBase
		{
		}
	}
}
