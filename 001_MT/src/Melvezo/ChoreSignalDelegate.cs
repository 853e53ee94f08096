/*
 * Turns one raising of an event into a trigger, for events with zero to three arguments. Each
 * constructor subscribes a private handler through the caller's adder. That handler unsubscribes
 * itself through the remover and then triggers, so later raisings are not seen. Cancel
 * unsubscribes the same way. These signals never set IsSharable, so they are canceled together
 * with the waiting chore.
 */
using System;

namespace Melvezo
{
    /// Triggered the first time the event (added by adder, removed by remover) is raised.
    public class ChoreSignalDelegate : ChoreSignal
    {
        private readonly Action<Action> remover;

        public ChoreSignalDelegate(Action<Action> adder, Action<Action> remover_)
        {
            // The remover is stored before subscribing because the handler reads it, and the adder
            // might raise the event at once.
            remover = remover_;
            adder(Handler);
        }

        private void Handler()
        {
            // Each method-group conversion makes a new delegate, but delegates over the same
            // target and method compare equal, so this removes the one the adder received.
            remover(Handler);
            Trigger();
        }

        public override void Cancel()
        {
            remover(Handler);
            base.Cancel();
        }
    }

    public class ChoreSignalDelegate<T1> : ChoreSignal
    {
        private readonly Action<Action<T1>> remover;

        public ChoreSignalDelegate(Action<Action<T1>> adder, Action<Action<T1>> remover_)
        {
            remover = remover_;
            adder(Handler);
        }

        /// <summary>
        /// The event's arguments are dropped; only the fact that it was raised matters.
        /// </summary>
        private void Handler(T1 arg1)
        {
            remover(Handler);
            Trigger();
        }

        public override void Cancel()
        {
            remover(Handler);
            base.Cancel();
        }
    }

    public class ChoreSignalDelegate<T1, T2> : ChoreSignal
    {
        private readonly Action<Action<T1, T2>> remover;

        public ChoreSignalDelegate(Action<Action<T1, T2>> adder, Action<Action<T1, T2>> remover_)
        {
            remover = remover_;
            adder(Handler);
        }

        private void Handler(T1 arg1, T2 arg2)
        {
            remover(Handler);
            Trigger();
        }

        public override void Cancel()
        {
            remover(Handler);
            base.Cancel();
        }
    }

    public class ChoreSignalDelegate<T1, T2, T3> : ChoreSignal
    {
        private readonly Action<Action<T1, T2, T3>> remover;

        public ChoreSignalDelegate(Action<Action<T1, T2, T3>> adder, Action<Action<T1, T2, T3>> remover_)
        {
            remover = remover_;
            adder(Handler);
        }

        private void Handler(T1 arg1, T2 arg2, T3 arg3)
        {
            remover(Handler);
            Trigger();
        }

        public override void Cancel()
        {
            remover(Handler);
            base.Cancel();
        }
    }
}
