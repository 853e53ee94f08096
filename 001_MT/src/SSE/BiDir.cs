/*
 * Marks a message class as sent in both directions (MessageDirection.Both).
 */
using System;

namespace SSE
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BiDir : Melvezo.SSEMessageAttribute {
        public BiDir() : base(Melvezo.MessageDirection.Both) { }
    }
}
