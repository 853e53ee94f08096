/*
 * Extension coroutines that wait until a dialog reaches a point in its lifecycle. Each returns at
 * once if the dialog is not initialized, or if the state is already reached or can no longer come.
 * Otherwise it waits for the matching message from that dialog.
 */
using System.Collections;

using Melvezo;



namespace MT
{
    public static class DialogEx
    {
        public static IEnumerator WaitForOpening(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            // It waits only while the dialog has not started opening, is not open, and is not
            // closing or closed.
            if (!(dialog.IsOpening || dialog.IsOpened || dialog.IsClosed || dialog.IsClosing))
                yield return WaitFor.Message<Dialog.Opening>(dialog);
        }
        public static IEnumerator WaitForOpen(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            // A dialog that is closing or closed will not send Opened, so there is nothing to wait
            // for.
            if (!dialog.IsOpened)
                if (!(dialog.IsClosing || dialog.IsClosed))
                    yield return WaitFor.Message<Dialog.Opened>(dialog);
        }

        public static IEnumerator WaitForInput(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            // Resumes on whichever of Confirmed or Canceled arrives first.
            if (!(dialog.IsConfirmed || dialog.IsCanceled))
                yield return WaitFor.Any(WaitFor.Message<Dialog.Confirmed>(dialog), WaitFor.Message<Dialog.Canceled>(dialog));
        }

        public static IEnumerator WaitForClosing(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            // Waits only if the dialog is opening or open, since those are the cases where Closing
            // can still be sent.
            if (dialog.IsOpening || dialog.IsOpened)
                yield return WaitFor.Message<Dialog.Closing>(dialog);
        }
        public static IEnumerator WaitForClose(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            if (!dialog.IsClosed)
                yield return WaitFor.Message<Dialog.Closed>(dialog);
        }

        public static IEnumerator WaitForInAnimationComplete(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            // Returns at once unless the in-animation is running, even if the dialog was never
            // opened.
            if (dialog.IsOpening)
                yield return WaitFor.Message<Dialog.InAnimationComplete>(dialog);
        }
        public static IEnumerator WaitForOutAnimationComplete(this Dialog dialog)
        {
            if (!dialog.IsInitialized)
                yield break;

            if (dialog.IsClosing)
                yield return WaitFor.Message<Dialog.OutAnimationComplete>(dialog);
        }
    }
}
