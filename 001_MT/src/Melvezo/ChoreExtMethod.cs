/*
 * Convenience extensions: start a chore and keep it in a list, cancel a chore that may be null,
 * cancel every chore in a list, and turn a routine into an exit-and-continue instruction.
 */
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public static class ChoreExtMethod
    {
        public static T ExecuteAndAdd<T>(this List<T> list, System.Func<IEnumerator> func) where T : Chore
        {
            var chore = Chore.Execute(func);
            // Chore.Execute returns a plain Chore, so ret is non-null only when that object is a
            // T. The value is added to the list either way.
            var ret = chore as T; list.Add(ret);
            return ret;
        }

        public static T ExecuteAndAdd<T, TArg1>(this List<T> list, System.Func<TArg1, IEnumerator> func, TArg1 arg1) where T : Chore
        {
            var chore = Chore.Execute(func, arg1);
            var ret = chore as T; list.Add(ret);
            return ret;
        }

        // chore null-check이 귀찮아서 만든 extension.
        public static void SafeCancel(this Chore chore)
        {
            if (chore != null) chore.Cancel();
        }

        public static void CancelIfNotOnStack(this Chore chore)
        {
            // Skips a chore that is currently stepping, where Cancel would log an error and
            // refuse.
            if (chore != null && !chore.IsOnStack) chore.Cancel();
        }

        public static void CancelAll<T>(this List<T> list) where T : Chore
        {
            // Unlike SafeCancel this has no null check. Chores that have already finished just
            // return false.
            for (int i = 0; i < list.Count; ++i) { list[i].Cancel(); }
        }

        public static void CancelAndClearAll<T>(this List<T> list) where T : Chore
        {
            for (int i = 0; i < list.Count; ++i) { list[i].Cancel(); }
            // Clears the list after cancelling, so no references to finished chores remain.
            list.Clear();
        }

        /// yield return routine.AndContinue(): ends the chore and goes on with routine (Exit.AndContinue).
        public static ChoreInstruction AndContinue(this IEnumerator routine)
        {
            return Exit.AndContinue(routine);
        }
    }
}
