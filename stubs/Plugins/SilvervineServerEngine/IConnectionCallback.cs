// Stand-in for the Silvervine Server Engine client library: what a connection reports, from PerformIO().
using System;
using System.Collections.Generic;

namespace SilvervineServerEngine
{
    public interface IConnectionCallback
    {
        void DebugLog(LogLevel lv, string msg);
        void HandshakeSucceeded(long sessionId);
        void HandshakeFailed(HandshakeResultCode code);
        void ReceivedGameLogicMessageFromServer(ArraySegment<byte> data);
        void KickedByServer(KickReason kickReason, Dictionary<string, string> details);
        void SessionRepairStarted();
        void SessionRepairSucceeded(long newSessionId);
        void SessionRepairFailed(HandshakeResultCode code);
    }
}
