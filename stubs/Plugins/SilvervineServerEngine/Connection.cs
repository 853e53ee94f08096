// Stand-in for the Silvervine Server Engine client library: the game server is not rebuilt, so a
// started connection reaches no server; the next PerformIO() reports the handshake as failed.
using System;

namespace SilvervineServerEngine
{
    public class Connection : IDisposable
    {
        private readonly ConnectionArgument argument;
        private readonly IConnectionCallback callback;
        private bool started;

        public Connection(ConnectionArgument argument, IConnectionCallback callback)
        {
            this.argument = argument;
            this.callback = callback;
        }

        public void Start()
        {
            started = true;
        }

        public void PerformIO()
        {
            if (!started)
                return;

            started = false;
            callback.DebugLog(LogLevel.Warning, "No game server in this build: " + argument.ServerEndpoint);
            callback.HandshakeFailed(HandshakeResultCode.ConnectionFailed);
        }

        /// <summary>
        /// The data is dropped, because there is no server to take the message.
        /// </summary>
        public void EnqueueGameLogicMessageToServer(byte[] data)
        {
        }

        public void Dispose()
        {
            started = false;
        }
    }
}
