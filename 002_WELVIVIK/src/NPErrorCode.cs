/*
 * Codes grouped by hundreds: 0 means no error, 1–4 cover authentication and tokens, 101–105
 * network, and 201–202 billing.
 */
namespace WELVIVIK
{
	public enum NPErrorCode
	{
		NPNoError = 0,
		NPAuthenticationFailed = 1,
		NPGuestLoginWithToken = 2,
		WELVIVIKEntryCodeNotFound = 3,
		NPInvalidToken = 4,

		NPNetworkConnectionCannotEstablished = 101,
		NPNetworkConnectionDelayIsTooLong = 102,
		NPNetworkConnectionFailed = 103,
		NPNetworkConnectionLost = 104,
		NPNetworkConnectionInvalidServerResponse = 105,

		NPBillingCancel = 201,
		NPBillingRestoreItemExist = 202,
	}
}
