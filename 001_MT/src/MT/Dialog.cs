/*
 * Base for pooled UI dialogs. It spawns the prefab named by PrefabName, tracks open, confirm,
 * cancel and close state, and dispatches lifecycle messages from itself. Open runs the
 * in-animation chore, which sends Opening, plays InAnimation, enables input, then sends
 * InAnimationComplete and Opened. Close, or Confirm and Cancel with AutoClose, runs the
 * out-animation chore, which sends Closing, disables input, plays OutAnimation if visible, then
 * sets IsClosed and dispatches Closed. Hide runs that chore without the close steps, so Open can
 * show the dialog again. OnCleanup resets all flags so the instance can be set up once more.
 */
using System.Collections;
using System.Collections.Generic;

using Melvezo;

using UnityEngine;



namespace MT
{
    public abstract class Dialog : ResettableEntity<RectTransform>
    {
        //---------------------------------------
        // Message 정의
        //---------------------------------------

        public class DialogMessageBase : MessageBase
        { 
            /// <summary>
            /// Set to the sending dialog just before each dispatch, because one instance of each
            /// message is reused.
            /// </summary>
            public Dialog Dialog;
        }

        public class Opening : DialogMessageBase { }
        public class Opened : DialogMessageBase { }

        public class Confirmed : DialogMessageBase { }
        public class Canceled : DialogMessageBase { }

        public class Closing : DialogMessageBase { }
        public class Closed : DialogMessageBase { }

        public class InAnimationComplete : DialogMessageBase { }
        public class OutAnimationComplete : DialogMessageBase { }
        



        //---------------------------------------
        // Properties
        //---------------------------------------

        public abstract string PrefabName { get; }
        /// <summary>
        /// Null when the module's current dialog is not a Dialog, because of the as cast.
        /// </summary>
        public static Dialog CurrentDialog => DialogModule.CurrentDialog as Dialog;

        public DialogOptions Options;

        /// <summary>
        /// 전달시 값 공유하여 사용
        /// </summary>
        public Dictionary<string, string> Params = new Dictionary<string, string>();

        /// <summary>
        /// Sound names played by the default InAnimation and OutAnimation; setting them to other
        /// names changes the sounds.
        /// </summary>
        public string PopupOpenSound = "PopupOpen";
        public string PopupCloseSound = "PopupClose";

        /// <summary>
        /// Tr, 다이얼로그의 루트 Transform.
        /// </summary>
        public new RectTransform Tr { get; protected set; }
        /// <summary>
        /// IsOpened, true이면 Open을 통해 표시된 상태.
        /// </summary>
        public bool IsOpened { get; protected set; }
        /// <summary>
        /// IsClosed, true이면 Close를 통해 완전히 닫혀진 상태.
        /// </summary>
        public bool IsClosed { get; protected set; }
        /// <summary>
        /// IsConfirmed, true이면 Confirm을 통해 제출된 상태.
        /// </summary>
        public bool IsConfirmed { get; protected set; }
        /// <summary>
        /// IsCanceled, true이면 Cancel을 통해 취소된 상태.
        /// </summary>
        public bool IsCanceled { get; protected set; }
        /// <summary>
        /// IsVisible, true이면 다이얼로그가 표시된 상태.
        /// </summary>
        public bool IsVisible { get; protected set; }

        /// <summary>
        /// ConfirmType, 제출할 때 제출 방식.
        /// </summary>
        public DialogConfirmType ConfirmType { get; protected set; }
        /// <summary>
        /// CancelType, 취소할 때 취소 방식.
        /// </summary>
        public DialogCancelType CancelType { get; protected set; }
        /// <summary>
        /// AutoClose, 다이얼로그가 활성화될 때 지정한 시간 후 자동으로 닫힘.
        /// </summary>
        public float AutoClose { get; protected set; }

        /// <summary>
        /// These read the chore state, so they are true only while that animation chore is running.
        /// </summary>
        public bool IsOpening => inAnimationChore.IsExecuting;
        public bool IsClosing => outAnimationChore.IsExecuting;
        public bool IsInteractable
        {
            get => canvasGroup.interactable;
            protected set => canvasGroup.interactable = value;
        }



        //---------------------------------------
        // Melvezo
        //---------------------------------------

        protected override bool OnSetup(RectTransform parentTr)
        {
            var gameObject = PrefabPool.Spawn(PrefabName, parentTr);
            Tr = gameObject.transform as RectTransform;
            // The root stays inactive until InAnimation activates it.
            Tr.SetActive(false);

            // Set DispatcherNode for receiving event message from go.
            DispatcherNodeComponent.Register(Tr, this);

            Params.Clear();

            // Created but not started; Open, Hide and Close start them.
            inAnimationChore = Chore.Create(InAnimationChore);
            outAnimationChore = Chore.Create(OutAnimationChore);

            canvasGroup = Tr.GetOrAddComponent<CanvasGroup>();
            // Input stays off until the in-animation finishes.
            IsInteractable = false;

            return true;
        }

        protected override void OnCleanup()
        {
            IsOpened = false;
            IsClosed = false;
            IsConfirmed = false;
            IsCanceled = false;
            IsVisible = false;
            isCloseTriggered = false;

            ConfirmType = DialogConfirmType.None;
            CancelType = DialogCancelType.None;

            Params.Clear();
            AutoClose = 0.0f;

            if (Tr != null)
            {
                DispatcherNodeComponent.Unregister(Tr, this);
                PrefabPool.Despawn(Tr, true);
            }
        }



        //---------------------------------------
        // Event Handlers
        //---------------------------------------

        [Handler("DialogCanvas/Background")]
        void Handler_Background(InputAssistant.PointerClicked msg)
        {
            OnBackgroundTouched();
        }

        [Handler]
        void Handler(BackKeyModule.CloseDialogCall call)
        {
            // The back-key call names one dialog; every other dialog ignores it.
            if (this != call.Dialog)
                return;

            // With ConfirmWhenEscpae the back key confirms with Ok; otherwise it cancels with the
            // default Cancel type.
            if (HasOption(DialogOptions.ConfirmWhenEscpae))
                Confirm(DialogConfirmType.Ok);
            else
                Cancel();
        }

        [Handler(Local = true)]
        void Handler_Clicked(InputAssistant.Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);
        }



        //---------------------------------------
        // Public Methods
        //---------------------------------------

        public static T GetCurrentDialog<T>() where T : Dialog
        {
            return CurrentDialog as T;
        }

        public void Open()
        {
            // Open is ignored while either animation runs.
            if (inAnimationChore.IsExecuting || outAnimationChore.IsExecuting)
                return;

            // Only the first open sends Opening and Opened; after Hide, IsOpened is still true, so
            // a second Open replays the animation silently.
            isOpen = !IsOpened;

            inAnimationChore.Execute();
        }
        public void Hide()
        {
            if (IsClosed || isCloseTriggered || outAnimationChore.IsExecuting)
                return;

            // With isClose false, the out chore only animates; it sends no Closing or Closed and
            // leaves IsOpened set.
            isClose = false;

            outAnimationChore.Execute();
        }
        public void Close()
        {
            if (IsClosed || isCloseTriggered)
                return;

            // Closing with no input counts as a cancel of type Close, so anyone waiting on
            // Confirmed or Canceled still resumes.
            if (!IsConfirmed && !IsCanceled)
            {
                IsCanceled = true;
                CancelType = DialogCancelType.Close;
                canceledMsg.Dialog = this;
                canceledMsg.Dispatch(this);
            }

            isClose = true;
            // A chore already running from Hide is not restarted; it reads isClose again after the
            // animation, so the close steps still run.
            if (outAnimationChore != null && !outAnimationChore.IsExecuting)
                outAnimationChore.Execute();

            // Later Close and Hide calls now return early.
            isCloseTriggered = true;
        }

        protected virtual IEnumerator InAnimation()
        {
            SoundModule.PlaySound(PopupOpenSound);
            Tr.SetActive(true);
            yield return DialogAnimation.ZoomIn(Tr, backgroundCg);
        }
        protected virtual IEnumerator OutAnimation()
        {
            SoundModule.PlaySound(PopupCloseSound, 1f, 0.2f);
            yield return DialogAnimation.ZoomOut(Tr, backgroundCg);
            Tr.SetActive(false);
            // One more frame passes after the root is deactivated before the chore goes on.
            yield return WaitFor.Update();
        }



        //---------------------------------------
        // Protected Methods
        //---------------------------------------

        public void ResetInput()
        {
            // Clearing both results lets the dialog take new input, and WaitForInput waits again.
            IsConfirmed = false;
            ConfirmType = DialogConfirmType.None;

            IsCanceled = false;
            CancelType = DialogCancelType.None;
        }

        protected void Confirm(DialogConfirmType confirmType = DialogConfirmType.Ok)
        {
            IsConfirmed = true;
            ConfirmType = confirmType;
            confirmedMsg.Dialog = this;
            confirmedMsg.Dispatch(this);

            // Close sees IsConfirmed already set, so it adds no Canceled message.
            if (HasOption(DialogOptions.AutoClose))
                Close();
        }
        protected void Cancel(DialogCancelType cancelType = DialogCancelType.Cancel)
        {
            IsCanceled = true;
            CancelType = cancelType;
            canceledMsg.Dialog = this;
            canceledMsg.Dispatch(this);

            if (HasOption(DialogOptions.AutoClose))
                Close();
        }



        //---------------------------------------
        // Overridables
        //---------------------------------------

        protected virtual void OnActive()
        { }
        protected virtual void OnBackgroundTouched()
        {
            // Touches are ignored during animations, since input is enabled only after the
            // in-animation ends.
            if (!IsInteractable)
                return;

            if (!HasOption(DialogOptions.CancelWhenTouchOutside))
                return;

            HapticModule.TriggerHaptic(HapticType.UI);
            Cancel(DialogCancelType.Background);
        }



        bool HasOption(DialogOptions option)
        {
            // HasFlag is true only when every bit of option is set in Options.
            return Options.HasFlag(option);
        }



        //---------------------------------------
        // Members
        //---------------------------------------

        [SceneObject("UIRoot/DialogCanvas/Background")] private CanvasGroup backgroundCg;

        #region trigger message
        /// <summary>
        /// One message object per type, reused for every dispatch.
        /// </summary>
        Opening openingMsg = new Opening();
        Opened openedMsg = new Opened();
        Confirmed confirmedMsg = new Confirmed();
        Canceled canceledMsg = new Canceled();
        Closing closingMsg = new Closing();
        Closed closedMsg = new Closed();
        InAnimationComplete inAnimationComplete = new InAnimationComplete();
        OutAnimationComplete outAnimationComplete = new OutAnimationComplete();
        #endregion

        [Managed] Chore inAnimationChore;
        [Managed] Chore outAnimationChore;

        /// <summary>
        /// Set by Open, Hide and Close and read by the chores, so one chore body serves both show
        /// and re-show, and both hide and close.
        /// </summary>
        bool isOpen;
        bool isClose;
        bool isCloseTriggered;

        private CanvasGroup canvasGroup;



        IEnumerator InAnimationChore()
        {
            if (isOpen)
            {
                openingMsg.Dialog = this;
                openingMsg.Dispatch(this);
            }

            IsVisible = true;
            yield return InAnimation();
            // Input is enabled only after the in-animation finishes.
            IsInteractable = true;
            inAnimationComplete.Dialog = this;
            inAnimationComplete.Dispatch(this);
            if (isOpen)
            {
                IsOpened = true;
                openedMsg.Dialog = this;
                openedMsg.Dispatch(this);
            }
        }

        IEnumerator OutAnimationChore()
        {
            // Only a chore started or joined by Close sends Closing here.
            if (isClose)
            {
                IsOpened = false;
                closingMsg.Dialog = this;
                closingMsg.Dispatch(this);
            }

            IsInteractable = false;
            // A dialog that was never shown skips the out-animation but still finishes closing
            // below.
            if (IsVisible)
            {
                yield return OutAnimation();
                IsVisible = false;
                outAnimationComplete.Dialog = this;
                outAnimationComplete.Dispatch(this);
            }

            if (isClose)
            {
                // This covers a chore started by Hide and then joined by Close: Closing was
                // skipped at the start, so it is sent here.
                if (IsOpened)
                {
                    IsOpened = false;
                    closingMsg.Dialog = this;
                    closingMsg.Dispatch(this);
                }

                IsClosed = true;
                closedMsg.Dialog = this;
                // The chore yields on this dispatch, so IsClosing stays true until the returned
                // enumerator finishes.
                yield return Exitable.Dispatch(closedMsg, this);
            }
        }
    }
}
