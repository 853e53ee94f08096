// Stand-in for the Silvervine Server Engine client library: why a handshake with the server failed.
namespace SilvervineServerEngine
{
    public enum HandshakeResultCode
    {
        ConnectionFailed,
        Timeout,
        ServerDeny,
        ClientUnknown,
        ServerUnknown,
    }
}
