/*
 * Queues dialogs and shows them one at a time through a coroutine chore that opens the front
 * dialog, waits for it to close, and moves on. DoShow places each request in the queue, and the
 * Dialog.Closing and Dialog.Closed handlers resume the chore where it is suspended. currentStep
 * tells those callers which point the chore is waiting at. A child dialog requested while a parent
 * is open goes ahead of it, so the parent is hidden, stays queued, and opens again once the child
 * is gone. Town menus are hidden while the queue is processed and shown again when it empties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class DialogModule : Module
    {
        [SceneObject("UIRoot/DialogCanvas")]       RectTransform dialogCanvasTr;
        [SceneObject("UIRoot/DialogCanvas/Background")] RectTransform backgroundTr;
        /// <summary>
        /// Runs RequestProcessChore; DoShow and the handlers call Resume to release its
        /// WaitFor.Resume waits.
        /// </summary>
        [Managed] Chore requestProcessChore;

        public enum Step { None, Opening, Waiting, Closing }

        public static Dialog CurrentDialog { get; private set; }

        public override void OnRegistered()
        {
            dialogCanvasTr.SetActive(true);
            backgroundTr.SetActive(false);

            requestProcessChore = Chore.Create(RequestProcessChore);
        }

        public override void OnUnregistering()
        {
            CurrentDialog = null;

            dialogCanvasTr.SetActive(false);
            EntitySystem.Cleanup<Dialog>();
        }        

        public override void Update()
        {
            EntitySystem.Update<Dialog>();
        }

        public static void Show(Dialog dialog)
        {
            var module = GameSystem.FindModule<DialogModule>();
            if (module != null) {
                module.DoShow(dialog);
            }
        }

        public int GetQueueLength()
        {
            return queue.Count;
        }

        public bool AnyVisible()
        {
            foreach (var dialog in queue) {
                if (dialog.IsVisible)
                    return true;
            }
            return false;
        }

        List<Dialog> queue = new List<Dialog>();
        Step currentStep;
        /// <summary>
        /// Set when a child dialog jumps ahead of the current one, so the chore hides the current
        /// dialog instead of closing it.
        /// </summary>
        bool isChildRequested;
        void DoShow(Dialog dialog)
        {
            dialog.Setup(dialogCanvasTr);

            // With an empty queue the child flag is ignored, and the request is appended like any
            // other.
            if (0 < queue.Count && dialog.Options.HasFlag(DialogOptions.ChildDialog)) {
                if (currentStep == Step.Opening) {
                    queue.Insert(0, dialog);
                    isChildRequested = true;
                }
                else if (currentStep == Step.Waiting) {
                    queue.Insert(0, dialog);
                    isChildRequested = true;
                    requestProcessChore.Resume();
                }
                else if (currentStep == Step.Closing) {
                    // Index 1 puts the child right after the closing dialog, so it is shown as
                    // soon as that dialog is removed.
                    queue.Insert(1, dialog);
                }
                else {
                    Debug.LogError("Invalid dialog request");
                }
            }
            else {
                queue.Add(dialog);
            }

            if (0 < queue.Count && !requestProcessChore.IsExecuting) {
                requestProcessChore.Execute();
            }
        }

        [Handler]
        void Handler(Dialog.Closing msg)
        {
            // A close during Waiting clears any child request, so the chore takes its close path.
            if (msg.Dialog == CurrentDialog && currentStep == Step.Waiting) {
                isChildRequested = false;
                requestProcessChore.Resume();
            }
        }

        [Handler]
        void Handler(Dialog.Closed msg)
        {
            var dialog = msg.Dialog;

            var isCurrent = dialog == CurrentDialog;
            var index = queue.IndexOf(dialog);
            if (isCurrent || 0 < index) {
                queue.Remove(dialog);
                DPCModule.Reserve(1f, () => {
                    dialog.Cleanup();
                });
            }

            // A Closed message releases the chore only for the current dialog during Closing. Its
            // queue entry was removed above, so the loop moves to the next dialog.
            if (isCurrent && currentStep == Step.Closing) {
                requestProcessChore.Resume();
            }
        }

        IEnumerator RequestProcessChore()
        {
            dialogCanvasTr.SetActive(true);
            new TownMenu.SetVisibleCall
            {
                Tag = ToString(),
                VisibleStatus = MenuType.None
            }.Dispatch();

            while (0 < queue.Count) {
                var dialog = queue[0];
                CurrentDialog = dialog;
                backgroundTr.SetActive(!dialog.Options.HasFlag(DialogOptions.NoBackground));

                if (!dialog.IsClosed) {
                    currentStep = Step.Opening;
                    dialog.Open();
                    if (dialog.IsOpening)
                        yield return dialog.WaitForInAnimationComplete();
                }

                if (!dialog.IsClosed) {
                    if (0f < dialog.AutoClose) {
                        // Closing starts 0.8 seconds early, clamped at zero. An AutoClose of 2
                        // waits 1.2 game seconds, and an AutoClose of 0.5 closes at once.
                        yield return WaitFor.GameSeconds(Mathf.Max(0f, dialog.AutoClose - 0.8f));
                        dialog.Close();
                    }
                    else if (!isChildRequested) {
                        currentStep = Step.Waiting;
                        yield return WaitFor.Resume();
                    }
                }

                // The parent stays in the queue behind the child, so the loop shows the child next
                // and reopens the parent afterwards.
                if (isChildRequested) {
                    isChildRequested = false;
                    dialog.Hide();
                    if (dialog.IsClosing) {
                        yield return dialog.WaitForOutAnimationComplete();
                    }
                }
                else {
                    // Suspended until the Closed handler sees this dialog close and removes it
                    // from the queue.
                    currentStep = Step.Closing;
                    yield return WaitFor.Resume();

                    currentStep = Step.None;
                    CurrentDialog = null;
                }
            }

            backgroundTr.SetActive(false);
            new TownMenu.SetVisibleCall
            {
                Tag = ToString(),
                VisibleStatus = MenuType.All
            }.Dispatch();
        }
    }
}
