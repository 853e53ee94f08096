/*
 * Converts each SDK enum type to its int value with a plain cast, one AsInt overload per type, so
 * callers get the numeric code that the enum member was declared with.
 */
using WELVIVIK.Promotion;
using WELVIVIK.Service;

namespace WELVIVIK
{
	public static class NPEnum
	{
		public static int AsInt(NPErrorCode code)
		{
			return (int)code;
		}

		public static int AsInt(NPRequestTypeTag type) {
			return (int) type;
		}

		public static int AsInt(NPLoginType type) {
			return (int) type;
		}
		
		public static int AsInt(NPSnsType type) {
			return (int) type;
		}
		
		public static int AsInt(NPPushAgreementType type) {
			return (int) type;
		}
		
		public static int AsInt(NPPlateActionType type) {
			return (int)type;
		}

		public static int AsInt(NPBillingTransactionState state) {
			return (int)state;
		}
	}
}
