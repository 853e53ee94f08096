// Stand-in for UnityEngine.EventSystems event data: BaseEventData, PointerEventData, AxisEventData.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity keeps it for currentInputModule
        /// and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int clickCount { get; set; }
        public InputButton button { get; set; }
    }
}
