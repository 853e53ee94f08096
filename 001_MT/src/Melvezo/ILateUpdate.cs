/*
 * A LateUpdate callback, plus the integer priority it reports.
 */
namespace Melvezo
{
	public interface ILateUpdate
	{
		int LateUpdatePriority { get; }
		void LateUpdate();
	}
}
