/*
 * Turns EventSystem drag-and-drop callbacks into typed pointer messages. The handler interfaces
 * make the EventSystem call these methods. Each method passes its own shared static message,
 * together with the PointerEventData, to the base Dispatch. Unlike InputAssistant, no Selectable
 * interactability check is made before dispatching.
 */
namespace Melvezo
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// DisallowMultipleComponent keeps one instance per object, so each drag callback is dispatched
    /// once.
    /// </summary>
    [DisallowMultipleComponent, AddComponentMenu("SUF/Assistant/DragAssistant")]
    public class DragAssistant : UnityAssistantBase, IDragHandler, IDropHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        private static Dragged draggedMsg = new Dragged();
        private static Dropped droppedMsg = new Dropped();
        private static BeginDragged beginDraggedMsg = new BeginDragged();
        private static EndDragged endDraggedMsg = new EndDragged();
        private static InitializePotentialDragged initializePotentialDraggedMsg = new InitializePotentialDragged();

        /// <summary>
        /// The EventSystem calls OnInitializePotentialDrag first and OnBeginDrag once the drag
        /// threshold is passed. It then calls OnDrag per pointer move, OnEndDrag on release, and
        /// OnDrop on the object under the pointer.
        /// </summary>
        public void OnBeginDrag(PointerEventData data)
        {
            this.Dispatch(beginDraggedMsg, data);
        }

        public void OnDrag(PointerEventData data)
        {
            this.Dispatch(draggedMsg, data);
        }

        public void OnDrop(PointerEventData data)
        {
            this.Dispatch(droppedMsg, data);
        }

        public void OnEndDrag(PointerEventData data)
        {
            this.Dispatch(endDraggedMsg, data);
        }

        public void OnInitializePotentialDrag(PointerEventData data)
        {
            this.Dispatch(initializePotentialDraggedMsg, data);
        }

        public class BeginDragged : PointerMessageBase
        {
        }

        public class Dragged : PointerMessageBase
        {
        }

        public class Dropped : PointerMessageBase
        {
        }

        public class EndDragged : PointerMessageBase
        {
        }

        public class InitializePotentialDragged : PointerMessageBase
        {
        }
    }
}
