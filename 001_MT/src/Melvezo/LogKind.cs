/*
 * Kinds of log entry, which LogLevelUtil.ToLevel folds into three LogLevel values.
 */
namespace Melvezo
{
	public enum LogKind
	{
		Info,
		Important,
		Raw,
		Warning,
		Error,
		Exception,
	}
}
