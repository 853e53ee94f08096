/*
 * Waits for the first message of any registered kind. Each Kind call registers a handler with the
 * current dispatcher and keeps its type, filter and descriptor so that the same registration can
 * be undone later. The first delivered message is kept and the remaining registrations are
 * dropped. An expiry time, checked when polled, can instead end the wait without a message.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// Triggered by the first of the message kinds it listens to (or when it expires).
    public class ChoreSignalMessages : ChoreSignal
    {
        private struct Entry
        {
            public Type Type;
            public object Filter;
            public HandlerDesc Desc;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private Dispatcher dispatcher;
        private float expireTime;

        public MessageCore Message { get; private set; }
        public bool IsExpired { get; private set; }

        public T GetMessage<T>() where T : MessageCore
        {
            return Message as T;
        }

        public void Kind<T>(object filter = null, HandlerPriority priority = HandlerPriority.Default)
        {
            Kind<T>(filter, (int)priority);
        }

        public void Kind<T>(object filter, int priority)
        {
            var entry = new Entry();
            entry.Type = typeof(T);
            entry.Filter = filter;
            entry.Desc = HandlerDesc.From(priority, ChoreScheme.MultipleManaged, DispatchKind.Dispatch, true);
            entries.Add(entry);

            // The dispatcher is taken once, at the first Kind call, and every later registration
            // and unregistration goes to it.
            if (dispatcher == null) dispatcher = Cord.GetCurrentDispatcher();
            dispatcher.Register(entry.Type, (Action<MessageCore>)Handler, filter, entry.Desc);
        }

        public void Expire(float period)
        {
            // Zero clears the expiry. Example: at time 10 a period of 2.5 sets 12.5, and the first
            // poll at 12.5 or later expires the signal.
            expireTime = (period == 0) ? 0 : TimeEx.Time + period;
        }

        public override void Cancel()
        {
            UnregisterAll(null);
            base.Cancel();
        }

        protected override void Poll()
        {
            if (0 < expireTime && expireTime <= TimeEx.Time)
            {
                IsExpired = true;
                UnregisterAll(null);
                Trigger();
            }
        }

        private void Handler(MessageCore msg)
        {
            // Only the first message counts; anything after it, or after expiry, is ignored.
            if (Message != null || IsExpired) return;
            Message = msg;
            // Entries whose type equals the message's exact runtime type are not unregistered
            // here, but the list is still cleared.
            UnregisterAll(msg.GetType());
            Trigger();
        }

        private void UnregisterAll(Type exceptType)
        {
            // With no Kind call the list is empty, so the still-null dispatcher is never used.
            foreach (var entry in entries)
            {
                if (entry.Type == exceptType) continue;
                dispatcher.Unregister(entry.Type, (Action<MessageCore>)Handler, entry.Filter, entry.Desc);
            }
            entries.Clear();
        }
    }

    public class ChoreSignalMessages<T1, T2> : ChoreSignalMessages
        where T1 : MessageBase
        where T2 : MessageBase
    {
        /// <summary>
        /// Each accessor returns null unless the message is of that type.
        /// </summary>
        public T1 Message1 { get { return Message as T1; } }
        public T2 Message2 { get { return Message as T2; } }
    }

    public class ChoreSignalMessages<T1, T2, T3> : ChoreSignalMessages
        where T1 : MessageBase
        where T2 : MessageBase
        where T3 : MessageBase
    {
        public T1 Message1 { get { return Message as T1; } }
        public T2 Message2 { get { return Message as T2; } }
        public T3 Message3 { get { return Message as T3; } }
    }
}
