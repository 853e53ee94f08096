/*
 * Declares an enum with no named members, so only its zero default exists by name.
 */
namespace WELVIVIK.Promotion
{
	public enum NPPlateActionType
	{
	}
}
