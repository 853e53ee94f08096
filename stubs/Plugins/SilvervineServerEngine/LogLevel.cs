// Stand-in for the Silvervine Server Engine client library: the level of its debug log lines.
namespace SilvervineServerEngine
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
    }
}
