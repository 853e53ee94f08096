/*
 * SNS kinds numbered from 1: NPSnsFacebook = 1, NPSnsTwitter = 2.
 */
namespace WELVIVIK
{
	public enum NPSnsType
	{
		NPSnsFacebook = 1,
		NPSnsTwitter,
	}
}
