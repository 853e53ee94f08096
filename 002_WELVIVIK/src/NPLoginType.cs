/*
 * Login kinds numbered from NPLoginNone = 0 to NPLoginTwitter = 4.
 */
namespace WELVIVIK
{
	public enum NPLoginType
	{
		NPLoginNone = 0,
		NPLoginGuest,
		NPLoginFacebook,
		NPLoginGoogle,
		NPLoginTwitter,
	}
}
