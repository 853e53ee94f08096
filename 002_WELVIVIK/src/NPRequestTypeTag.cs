namespace WELVIVIK
{
	// the requests Toy sends to the native side; an answer carries the tag of its request
	public enum NPRequestTypeTag
	{
		EnterToy = 1,
		Login,
		ShowAccountMenu,
		Logout,
		GetUserInfo,
		RecoverUser,
		UnregisterService,
		GetSnsConnectionStatus,
		GetSnsUserInfo,
		GetFriends,
		SnsConnect,
		SnsDisconnect,
		ShowBanner,
		BillingRequestProducts,
		BillingPayment,
		BillingRestore,
		GetPushPolicy,
		ShowOfferwall,
		PushInit,
	}
}
