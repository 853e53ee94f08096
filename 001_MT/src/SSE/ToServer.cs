/*
 * Attribute that marks message classes with MessageDirection.ToServer.
 */
using System;

namespace SSE
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ToServer : Melvezo.SSEMessageAttribute {
        public ToServer() : base(Melvezo.MessageDirection.ToServer) { }
    }
}
