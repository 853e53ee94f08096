// Stand-in for the Silvervine Server Engine client library: why the server closed a session.
namespace SilvervineServerEngine
{
    public enum KickReason
    {
        ClientUnknown,
        NoSuchSession,
        WrongSessionSecret,
        LoginFailed,
        ClosedProtocol,
        ReplacedByAnotherSocket,
        ByApplication,
        UnhandledException,
        ServerShuttingDown,
        StartMaintenance,
    }
}
