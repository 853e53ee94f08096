/*
 * Bridges a Unity coroutine into a chore signal: the constructor starts a watcher coroutine that
 * yields on the given one and triggers once it has ended.
 */
using System.Collections;
using UnityEngine;

namespace Melvezo
{
    /// Triggered when a Unity coroutine ends (watched by GameSystem.CoroutineProcessor).
    public class ChoreSignalCoroutine : ChoreSignal
    {
        public ChoreSignalCoroutine(Coroutine coroutine)
        {
            IsSharable = true;
            GameSystem.CoroutineProcessor.StartCoroutine(Watch(coroutine));
        }

        private IEnumerator Watch(Coroutine coroutine)
        {
            yield return coroutine;
            Trigger();
        }
    }
}
