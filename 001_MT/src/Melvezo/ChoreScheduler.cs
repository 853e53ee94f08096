/*
 * Steps each chore to its next yield and then files it in the list for that yield type. The
 * per-frame methods take chores out of those lists and step them again. PreUpdate swaps
 * updateChores with nextUpdateChores, so a chore that yields Update during a frame runs in the
 * next frame's Update. Custom-hosted chores are never filed: CustomExecute steps them and records
 * their yield, and MarkCustomUpdatable flags each one as ready or not. Service runs every phase in
 * frame order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// Runs chores over frames: each chore steps to its next yield, then waits in the list that yield names
    /// (next Update, FixedUpdate, OnDisplaying, a time, or a signal).
    public class ChoreScheduler
    {
        private List<Chore> updateChores = new List<Chore>();
        private List<Chore> nextUpdateChores = new List<Chore>();
        private List<Chore> fixedUpdateChores = new List<Chore>();
        private List<Chore> displayingChores = new List<Chore>();
        private List<Chore> timeChores = new List<Chore>();
        private List<Chore> signalChores = new List<Chore>();
        private List<Chore> customChores = new List<Chore>();
        /// <summary>
        /// Holds the last yield of each custom-hosted chore, and its keys are kept in step with
        /// customChores.
        /// </summary>
        private Dictionary<Chore, Chore.YieldType> customYields = new Dictionary<Chore, Chore.YieldType>();
        /// <summary>
        /// Collects the chores taken from their lists for one run, and RunTaken copies and clears
        /// it before stepping any of them.
        /// </summary>
        private List<Chore> running = new List<Chore>();

        /// <summary>
        /// The previous value is restored after each step, so a nested step reports the innermost
        /// chore.
        /// </summary>
        internal Chore Current { get; private set; }

        public void Initialize()
        {
        }

        public void Cleanup()
        {
            var all = new List<Chore>();
            all.AddRange(updateChores); all.AddRange(nextUpdateChores); all.AddRange(fixedUpdateChores);
            all.AddRange(displayingChores); all.AddRange(timeChores); all.AddRange(signalChores); all.AddRange(customChores);
            // Chores that are currently executing on the stack are left out of the cancel.
            foreach (var chore in all) { if (!chore.IsOnStack) chore.Cancel(); }
            updateChores.Clear(); nextUpdateChores.Clear(); fixedUpdateChores.Clear(); displayingChores.Clear();
            timeChores.Clear(); signalChores.Clear(); customChores.Clear(); customYields.Clear();
        }

        internal void Schedule(Chore chore)
        {
            // The first step runs at once, inside the caller's frame.
            Step(chore);
        }

        internal void CancelSchedule(Chore chore)
        {
            // A chore found in none of the regular lists is removed from the custom set instead.
            if (!Remove(chore)) { customChores.Remove(chore); customYields.Remove(chore); }
            var signal = chore.Signal;
            // A signal that is not sharable and not yet triggered is cancelled along with the
            // chore.
            if (signal != null && !signal.IsSharable && !signal.IsTriggered) signal.Cancel();
        }

        internal void CustomExecute(Chore chore)
        {
            // The flag is cleared before the step and set again by the next MarkCustomUpdatable.
            chore.CustomUpdatable = false;
            var yield = StepOnly(chore);
            // A chore that has finished, or now belongs to another scheduler, is dropped from the
            // custom set.
            if (chore.IsExecuting && chore.Scheduler == this)
            {
                // The chore is added to the list only the first time, and later calls only update
                // its recorded yield.
                if (!customYields.ContainsKey(chore)) customChores.Add(chore);
                customYields[chore] = yield;
            }
            else
            {
                customChores.Remove(chore); customYields.Remove(chore);
            }
        }

        public void PreUpdate()
        {
            // The swap hands over the chores filed for the next frame, and what was in
            // updateChores becomes the list that new Update yields go into.
            Util.Swap(ref updateChores, ref nextUpdateChores);
            RunSignaled();
            MarkCustomUpdatable();
        }

        public void FixedUpdate()
        {
            RunAll(fixedUpdateChores);
        }

        public void Update()
        {
            RunSignaled();
            RunTimed();
            RunAll(updateChores);
        }

        public void EndFrame()
        {
            MarkCustomUpdatable();
        }

        public void OnDisplaying()
        {
            RunAll(displayingChores);
        }

        /// One whole frame for a Cord thread.
        public void Service()
        {
            PreUpdate();
            FixedUpdate();
            Update();
            OnDisplaying();
            EndFrame();
        }

        private void Step(Chore chore)
        {
            var yield = StepOnly(chore);
            // A chore that has finished, moved to another scheduler or is custom-hosted is not
            // filed, and neither is one whose yield matches no case below.
            if (!chore.IsExecuting || chore.Scheduler != this || chore.CustomHosting) return;
            switch (yield)
            {
                case Chore.YieldType.Update: nextUpdateChores.Add(chore); break;
                case Chore.YieldType.FixedUpdate: fixedUpdateChores.Add(chore); break;
                case Chore.YieldType.OnDisplaying: displayingChores.Add(chore); break;
                case Chore.YieldType.Time: timeChores.Add(chore); break;
                case Chore.YieldType.Signal: signalChores.Add(chore); break;
            }
        }

        private Chore.YieldType StepOnly(Chore chore)
        {
            var prev = Current;
            Current = chore;
            var yield = chore.StepExecute();
            Current = prev;
            return yield;
        }

        private bool Remove(Chore chore)
        {
            // The search stops at the first list that contained the chore.
            return updateChores.Remove(chore) || nextUpdateChores.Remove(chore) || fixedUpdateChores.Remove(chore)
                || displayingChores.Remove(chore) || timeChores.Remove(chore) || signalChores.Remove(chore);
        }

        private void RunAll(List<Chore> list)
        {
            if (list.Count == 0) return;
            // Because the list is emptied before stepping, a chore that yields the same type again
            // waits for the next call instead of looping here.
            running.AddRange(list);
            list.Clear();
            RunTaken();
        }

        private void RunSignaled()
        {
            for (int i = 0; i < signalChores.Count; ++i)
            {
                var signal = signalChores[i].Signal;
                // A chore whose signal is null counts as ready, and i-- keeps the index right
                // after the removal.
                if (signal == null || signal.IsTriggered) { running.Add(signalChores[i]); signalChores.RemoveAt(i--); }
            }
            RunTaken();
        }

        private void RunTimed()
        {
            float now = TimeEx.Time;
            for (int i = 0; i < timeChores.Count; ++i)
            {
                // The time is read once, so every chore in a pass is compared with the same now.
                // For example, with now at 5.0, a chore with AwakeTime 5.0 runs and one with 5.1
                // waits.
                if (timeChores[i].AwakeTime <= now) { running.Add(timeChores[i]); timeChores.RemoveAt(i--); }
            }
            RunTaken();
        }

        // Steps the chores taken out of their lists; a chore canceled meanwhile by another is skipped.
        private void RunTaken()
        {
            if (running.Count == 0) return;
            var taken = running.ToArray();
            running.Clear();
            foreach (var chore in taken)
            {
                // A chore can be cancelled, moved or put on the stack by an earlier chore in the
                // same batch, and this check skips it.
                if (chore.IsExecuting && chore.Scheduler == this && !chore.IsOnStack) Step(chore);
            }
        }

        private void MarkCustomUpdatable()
        {
            for (int i = 0; i < customChores.Count; ++i)
            {
                var chore = customChores[i];
                // Chores that have finished or are no longer custom-hosted are removed here, and
                // i-- compensates for the removal.
                if (!chore.IsExecuting || !chore.CustomHosting) { customYields.Remove(chore); customChores.RemoveAt(i--); continue; }
                chore.CustomUpdatable = IsReady(chore, customYields[chore]);
            }
        }

        private static bool IsReady(Chore chore, Chore.YieldType yield)
        {
            switch (yield)
            {
                case Chore.YieldType.Time: return chore.AwakeTime <= TimeEx.Time;
                case Chore.YieldType.Signal: return chore.Signal == null || chore.Signal.IsTriggered;
                // Yield types other than Time and Signal count as ready at once.
                default: return true;
            }
        }
    }
}
