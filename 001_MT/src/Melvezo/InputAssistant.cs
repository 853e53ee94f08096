/*
 * Converts UI input into typed messages for a receiver, from two sources. The first is the
 * EventSystem pointer, selection and navigation callbacks received through the handler interfaces.
 * The second is the value-change events of any Button, Toggle, Slider, Scrollbar, Dropdown,
 * InputField or ScrollRect on the same object; Awake subscribes to these and OnDestroy
 * unsubscribes. Every handler except DispatchTestPointerClickMessage checks IsActive first, so
 * nothing is dispatched while a Selectable on the object is not interactable. Each event type
 * reuses one static message shared by all instances. Value handlers write Value before
 * dispatching, and the message keeps that value afterwards.
 */
namespace Melvezo
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [DisallowMultipleComponent, AddComponentMenu("SUF/Assistant/InputAssistant")]
    public class InputAssistant : UnityAssistantBase, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler, ISelectHandler, IDeselectHandler, IUpdateSelectedHandler, ISubmitHandler, ICancelHandler, IMoveHandler
    {
        /// <summary>
        /// This is false unless set. The EventSystem sends UpdateSelected every frame to the
        /// selected object, so OnUpdateSelected dispatches only when this is true.
        /// </summary>
        [Tooltip("UpdateSelected 이벤트를 사용한다.")]
        public bool UseUpdateSelected;
        /// <summary>
        /// There is one static instance per message type, shared by every InputAssistant. Fields
        /// such as Value stay set after dispatch until the next event of that type overwrites them.
        /// </summary>
        private static PointerDown downMsg = new PointerDown();
        private static PointerUp upMsg = new PointerUp();
        private static PointerClicked pointerClickedMsg = new PointerClicked();
        private static PointerEntered enteredMsg = new PointerEntered();
        private static PointerExited exitedMsg = new PointerExited();
        private static Scrolled scrolledMsg = new Scrolled();
        private static Selected selectedMsg = new Selected();
        private static Deselected deselectedMsg = new Deselected();
        private static UpdateSelected updateSelectedMsg = new UpdateSelected();
        private static Submitted submittedMsg = new Submitted();
        private static Canceled canceledMsg = new Canceled();
        private static Moved movedMsg = new Moved();
        private static Clicked clickedMsg = new Clicked();
        private static DropdownChanged dropdownChangedMsg = new DropdownChanged();
        private static EditEnded editEndedMsg = new EditEnded();
        private static BoolValueChanged boolValueChangedMsg = new BoolValueChanged();
        private static IntValueChanged intValueChangedMsg = new IntValueChanged();
        private static FloatValueChanged floatValueChangedMsg = new FloatValueChanged();
        private static StringValueChanged stringValueChangedMsg = new StringValueChanged();
        private static Vector2ValueChanged vector2ValueChangedMsg = new Vector2ValueChanged();
        /// <summary>
        /// These are cached in Awake. Each stays null when the object lacks that component, and the
        /// null checks in Awake and OnDestroy rely on that.
        /// </summary>
        private Selectable selectable;
        private Button button;
        private Toggle toggle;
        private Slider slider;
        private Scrollbar scrollbar;
        private Dropdown dropdown;
        private InputField inputField;
        private ScrollRect scrollRect;

        /// <summary>
        /// Calls base.Awake first, then looks up each UI component once and subscribes the matching
        /// handler. Only components present at Awake time are observed; a component added later
        /// gets no listener.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.selectable = base.GetComponent<Selectable>();
            this.button = base.GetComponent<Button>();
            if (this.button != null)
            {
                this.button.onClick.AddListener(new UnityAction(this.OnClick));
            }
            this.toggle = base.GetComponent<Toggle>();
            if (this.toggle != null)
            {
                this.toggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnBoolValueChanged));
            }
            this.slider = base.GetComponent<Slider>();
            if (this.slider != null)
            {
                // Slider and Scrollbar both feed OnFloatValueChanged. A receiver gets the same
                // FloatValueChanged message from either and cannot tell them apart by message
                // type.
                this.slider.onValueChanged.AddListener(new UnityAction<float>(this.OnFloatValueChanged));
            }
            this.scrollbar = base.GetComponent<Scrollbar>();
            if (this.scrollbar != null)
            {
                this.scrollbar.onValueChanged.AddListener(new UnityAction<float>(this.OnFloatValueChanged));
            }
            this.dropdown = base.GetComponent<Dropdown>();
            if (this.dropdown != null)
            {
                // The Dropdown reports an index, which OnDropdownChanged turns into the OptionData
                // at that index.
                this.dropdown.onValueChanged.AddListener(new UnityAction<int>(this.OnDropdownChanged));
            }
            this.inputField = base.GetComponent<InputField>();
            if (this.inputField != null)
            {
                // InputField sends StringValueChanged on each edit and EditEnded once, with the
                // final text, when editing finishes.
                this.inputField.onValueChanged.AddListener(new UnityAction<string>(this.OnStringValueChanged));
                this.inputField.onEndEdit.AddListener(new UnityAction<string>(this.OnEditEnded));
            }
            this.scrollRect = base.GetComponent<ScrollRect>();
            if (this.scrollRect != null)
            {
                this.scrollRect.onValueChanged.AddListener(new UnityAction<Vector2>(this.OnVector2ValueChanged));
            }
        }

        /// <summary>
        /// Builds event data without an EventSystem and skips IsActive, so this dispatches
        /// PointerClicked even when the object is not interactable.
        /// </summary>
        public void DispatchTestPointerClickMessage()
        {
            this.Dispatch(pointerClickedMsg, new PointerEventData(null));
        }

        /// <summary>
        /// When a Selectable is present, Selectable.IsInteractable decides. Without one, only
        /// whether the object is active in the hierarchy counts. For example, a Button with
        /// interactable off blocks every message, including Clicked.
        /// </summary>
        private bool IsActive()
        {
            if (this.selectable != null)
            {
                return this.selectable.IsInteractable();
            }
            return base.gameObject.activeInHierarchy;
        }

        private void OnBoolValueChanged(bool value)
        {
            if (this.IsActive())
            {
                boolValueChangedMsg.Value = value;
                this.Dispatch(boolValueChangedMsg);
            }
        }

        private void OnClick()
        {
            if (this.IsActive())
            {
                this.Dispatch(clickedMsg);
            }
        }

        private void OnDropdownChanged(int value)
        {
            if (this.IsActive())
            {
                // The index indexes the Dropdown's options list. The message carries that
                // OptionData entry (text and image), not the index.
                dropdownChangedMsg.Value = this.dropdown.options[value];
                this.Dispatch(dropdownChangedMsg);
            }
        }

        private void OnEditEnded(string value)
        {
            if (this.IsActive())
            {
                editEndedMsg.Value = value;
                this.Dispatch(editEndedMsg);
            }
        }

        private void OnFloatValueChanged(float value)
        {
            if (this.IsActive())
            {
                floatValueChangedMsg.Value = value;
                this.Dispatch(floatValueChangedMsg);
            }
        }

        private void OnIntValueChanged(int value)
        {
            if (this.IsActive())
            {
                intValueChangedMsg.Value = value;
                this.Dispatch(intValueChangedMsg);
            }
        }

        /// <summary>
        /// The EventSystem sends this on navigation input while this object is selected;
        /// AxisEventData carries the move direction.
        /// </summary>
        public void OnMove(AxisEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(movedMsg, data);
            }
        }

        /// <summary>
        /// Removing with a newly created delegate works because delegates for the same method on
        /// the same target compare equal, so each listener added in Awake is found. Only the
        /// components cached in Awake are unsubscribed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (this.button != null)
            {
                this.button.onClick.RemoveListener(new UnityAction(this.OnClick));
            }
            if (this.toggle != null)
            {
                this.toggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnBoolValueChanged));
            }
            if (this.slider != null)
            {
                this.slider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnFloatValueChanged));
            }
            if (this.scrollbar != null)
            {
                this.scrollbar.onValueChanged.RemoveListener(new UnityAction<float>(this.OnFloatValueChanged));
            }
            if (this.dropdown != null)
            {
                this.dropdown.onValueChanged.RemoveListener(new UnityAction<int>(this.OnDropdownChanged));
            }
            if (this.inputField != null)
            {
                this.inputField.onValueChanged.RemoveListener(new UnityAction<string>(this.OnStringValueChanged));
                this.inputField.onEndEdit.RemoveListener(new UnityAction<string>(this.OnEditEnded));
            }
            if (this.scrollRect != null)
            {
                this.scrollRect.onValueChanged.RemoveListener(new UnityAction<Vector2>(this.OnVector2ValueChanged));
            }
        }

        /// <summary>
        /// This is the EventSystem click, separate from the Button's onClick that produces Clicked.
        /// With a Button on the object, one click can dispatch both PointerClicked and Clicked.
        /// </summary>
        public void OnPointerClick(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(pointerClickedMsg, data);
            }
        }

        public void OnPointerDown(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(downMsg, data);
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(enteredMsg, data);
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(exitedMsg, data);
            }
        }

        public void OnPointerUp(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(upMsg, data);
            }
        }

        public void OnScroll(PointerEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(scrolledMsg, data);
            }
        }

        /// <summary>
        /// Selected, Deselected, Submitted and Canceled carry the BaseEventData and apply to the
        /// object the EventSystem currently has selected.
        /// </summary>
        public void OnSelect(BaseEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(selectedMsg, data);
            }
        }

        private void OnStringValueChanged(string value)
        {
            if (this.IsActive())
            {
                stringValueChangedMsg.Value = value;
                this.Dispatch(stringValueChangedMsg);
            }
        }

        public void OnSubmit(BaseEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(submittedMsg, data);
            }
        }

        public void OnCancel(BaseEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(canceledMsg, data);
            }
        }

        public void OnDeselect(BaseEventData data)
        {
            if (this.IsActive())
            {
                this.Dispatch(deselectedMsg, data);
            }
        }

        /// <summary>
        /// UpdateSelected arrives every frame while this object is selected. DebugLog is switched
        /// off for this single dispatch to keep per-frame messages out of the log, and the previous
        /// setting is restored afterwards.
        /// </summary>
        public void OnUpdateSelected(BaseEventData data)
        {
            if (this.UseUpdateSelected && this.IsActive())
            {
                bool debugLog = base.DebugLog;
                base.DebugLog = false;
                this.Dispatch(updateSelectedMsg, data);
                base.DebugLog = debugLog;
            }
        }

        /// <summary>
        /// ScrollRect reports its normalized scroll position as a Vector2 whose axes each run from
        /// 0 to 1.
        /// </summary>
        private void OnVector2ValueChanged(Vector2 value)
        {
            if (this.IsActive())
            {
                vector2ValueChangedMsg.Value = value;
                this.Dispatch(vector2ValueChangedMsg);
            }
        }

        /// <summary>
        /// Value-change and click messages derive from UIMessageBase and are dispatched without
        /// event data. Pointer, axis and selection messages derive from PointerMessageBase,
        /// AxisMessageBase or DefaultMessageBase and are dispatched with the EventSystem data.
        /// </summary>
        public class BoolValueChanged : UIMessageBase
        {
            public bool Value;
        }

        public class Canceled : DefaultMessageBase
        {
        }

        public class Clicked : UIMessageBase
        {
        }

        public class Deselected : DefaultMessageBase
        {
        }

        public class PointerDown : PointerMessageBase
        {
        }

        public class DropdownChanged : UIMessageBase
        {
            /// <summary>
            /// Holds the selected option entry, looked up from the Dropdown's options by the
            /// reported index.
            /// </summary>
            public Dropdown.OptionData Value;
        }

        public class EditEnded : UIMessageBase
        {
            public string Value;
        }

        public class FloatValueChanged : UIMessageBase
        {
            public float Value;
        }

        public class IntValueChanged : UIMessageBase
        {
            public int Value;
        }

        public class PointerClicked : PointerMessageBase
        {
        }

        public class PointerEntered : PointerMessageBase
        {
        }

        public class PointerExited : PointerMessageBase
        {
        }

        public class PointerUp : PointerMessageBase
        {
        }

        public class Moved : AxisMessageBase
        {
        }

        public class Scrolled : PointerMessageBase
        {
        }

        public class Selected : DefaultMessageBase
        {
        }

        public class StringValueChanged : UIMessageBase
        {
            public string Value;
        }

        public class Submitted : DefaultMessageBase
        {
        }

        public class UpdateSelected : DefaultMessageBase
        {
        }

        public class Vector2ValueChanged : UIMessageBase
        {
            public Vector2 Value;
        }
    }
}
