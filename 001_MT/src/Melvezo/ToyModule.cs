/*
 * Wraps the WELVIVIK Toy SDK for the game. It covers login, guest account linking, SNS connection
 * and Facebook friend lists, billing, local push, banners and the offerwall, and turns each
 * asynchronous SDK callback into a dispatched message object. Login is a chain driven by authStep:
 * Login or LoginOnLoading calls EnterToy, whose callback leads to a login, RecoverUser or
 * GetUserInfo. A successful OnGetUserInfo sets logined and the user fields, dispatches
 * LoginFinished and returns authStep to None, while LoginFailed ends failing paths the same way.
 * Friend paging and product requests share one retry counter and one pending Chore, and most
 * members call through the toy field that OnRegistered sets.
 */
using WELVIVIK;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Auth = WELVIVIK.Auth;
using Promotion = WELVIVIK.Promotion;
using Social = WELVIVIK.Social;
using Store = WELVIVIK.Store;

namespace Melvezo
{
	public partial class ToyModule : Module
	{
		/// <summary>
		/// Copies the fields of an Auth.NXPToyUserInfo at construction; it is built for the
		/// player's own Facebook info and for each friend, and Npsn is the key used to drop
		/// duplicate friends and the player's own entry.
		/// </summary>
		public class FacebookUserInfo
		{
			public string		Email;
			public string		Name;
			public string		Birthday;
			public long		Npsn;
			public string		FirstName;
			public string		LastName;
			public string		PictureUrl;
			public int			MaxAgeRange;
			public int			MinAgeRange;
			public int			Gender;
			public int			MembershipType;
			public string		SubId;
			public string		MemberId;

			public FacebookUserInfo(Auth.NXPToyUserInfo userInfo)
			{
				Email				= userInfo.email;
				Name				= userInfo.name;
				Birthday			= userInfo.birthDay;
				Npsn				= userInfo.npsn;
				FirstName			= userInfo.firstName;
				LastName			= userInfo.lastName;
				PictureUrl			= userInfo.pictureUrl;
				MaxAgeRange		= userInfo.age_range_max;
				MinAgeRange		= userInfo.age_range_min;
				Gender			= userInfo.gender;
				MembershipType	= userInfo.memType;
				SubId				= userInfo.subID;
				MemberId			= userInfo.memID;
			}
		}

		/// <summary>
		/// Built in OnBillingRequestProducts only for products whose valid flag is 1.
		/// </summary>
		public class ProductInfo
		{
			public string		ProductId;
			public long			PriceAmountMicros;
			public string		LocalizedDescription;
			public string		LocalizedPrice;
			public string		LocalizedTitle;
			public string		PriceCurrencyCode;

			public ProductInfo(Store.NXPToyBillingProduct productInfo)
			{
				ProductId				= productInfo.productId;
				PriceAmountMicros		= productInfo.priceAmountMicros;
				LocalizedDescription	= productInfo.localizedDescription;
				LocalizedPrice			= productInfo.localizedPrice;
				LocalizedTitle			= productInfo.localizedTitle;
				PriceCurrencyCode		= productInfo.priceCurrencyCode;
			}
		}

		#region Messages

		/// <summary>
		/// Carries the raw SDK result together with its int error code cast to NPErrorCode.
		/// </summary>
		public class ToyResultMessageBase : SuccessMessageBase
		{
			public NPErrorCode				ErrorCode;
			public NXPToyResult				Result;
		}
		
		/// <summary>
		/// Sent with DispatchResult(true) from OnGetUserInfo and DispatchResult(false) from
		/// LoginFailed; Step is read from authStep before it is reset to None, so it names the step
		/// that produced the outcome.
		/// </summary>
		public class LoginFinished : SuccessMessageBase
		{
			public NPErrorCode				ErrorCode;
			public AuthStep					Step;
		}

		/// <summary>
		/// Sent by OnLogout, which handles both Logout and UnregisterService.
		/// </summary>
		public class LogoutFinished : ToyResultMessageBase {}
		public class ConnectAccountFinished : ToyResultMessageBase {}
		public class GameServiceClosed : ToyResultMessageBase {}
		public class UnknownResultReceived : ToyResultMessageBase {}
		/// <summary>
		/// Sent only when EnterToy fails during LoginOnLoading, in place of LoginFinished.
		/// </summary>
		public class OnLoadingLoginFailed : ToyResultMessageBase {}

		/// <summary>
		/// Holds the product id, stamp token and service payload of a transaction in the Purchased
		/// state.
		/// </summary>
		public class BillingInformation
		{
			public string									ProductId;
			public string									StampToken;
			public string									ServicePayload;
			
			public BillingInformation() {}
		}

		public class ToyBillingResultMessageBase : MessageBase
		{
			public NPErrorCode								ErrorCode;
			public Store.NXPToyBillingResult				Result;
		}

		/// <summary>
		/// Information stays null unless the first transaction of a successful payment is
		/// Purchased.
		/// </summary>
		public class BillingResult : ToyBillingResultMessageBase
		{
			public BillingInformation						Information;
		}

		/// <summary>
		/// Informations is an empty list when a successful restore has no Purchased transactions,
		/// and null when the restore call itself returns an error.
		/// </summary>
		public class BillingRestoreResult : ToyBillingResultMessageBase
		{
			public List<BillingInformation>					Informations;
		}

		public class NotificationReceived : MessageBase
		{
			/// <summary>
			/// Holds the JSON payload exactly as the PushInit callback delivers it.
			/// </summary>
			public JSONNode									ReceiveNotification;// JSON Object
		}

		public class BannerClicked : MessageBase
		{
			public string									LandInfo;
		}

		public class BannerFailed : MessageBase
		{
			public NXPToyResult								Result;
		}

		public class BannerDismissed : MessageBase {}

		public class FacebookUserInfoReceived : MessageBase
		{
			public FacebookUserInfo							UserInfo;
		}

		/// <summary>
		/// One instance gathers friends across every page of a paged request and is dispatched
		/// once, when hasNext is no longer 1; Friends starts empty so the first page can be
		/// appended directly.
		/// </summary>
		public class FacebookFriendsReceived : MessageBase
		{
			public string									FacebookId;
			public List<FacebookUserInfo>					Friends = new List<FacebookUserInfo>();
		}

		public class GetSnsFriendsFailed : MessageBase
		{
			public NPSnsType								SnsType;
		}

		public class AccountLinkResult : MessageBase
		{
			/// <summary>
			/// False on any error; sent by OnConnectAccount and by OnSnsConnected.
			/// </summary>
			public bool										Result;
		}

		public class AccountUnlinkResult : MessageBase
		{
			public bool										Result;
		}

		public class ToyProductInfoUpdated : MessageBase
		{
			public List<ProductInfo>						ToyProducts;
		}

		/// <summary>
		/// Sent when guest linking switches to a different account, after local user state is
		/// cleared and before the user info is fetched again.
		/// </summary>
		public class AccountChanged : MessageBase {}
		/// <summary>
		/// Sent only for closes whose screenName is "offerwall".
		/// </summary>
		public class OfferwallClosed : MessageBase { public Promotion.NXPToyCloseResult Result; }

		#endregion Messages
	}

	public partial class ToyModule : Module
	{
		/// <summary>
		/// Compared with raw int error codes; it sets IsMaintenance in LoginFailed and makes
		/// OnEnterToy show a banner before failing.
		/// </summary>
		public const int MAINTENANCE_ERROR_CODE = -9;
		
		/// <summary>
		/// None means no auth request is running; Login refuses to start unless it is None.
		/// EnterToy marks a pending EnterToy, and Login or Guest mark the login type issued after
		/// it.
		/// </summary>
		public enum AuthStep
		{
			None		= 0,
			EnterToy,
			Login,
			Guest,
		}

		/// <summary>
		/// Compared as an int with loginResultType, so the implicit values 0, 1 and 2 must keep
		/// this order; only the Change value is acted on.
		/// </summary>
		public enum NXPLoginResultType
		{
			NXPLoginResultTypeLogin
			,	NXPLoginResultTypeLink
			,	NXPLoginResultTypeChange
		}

		public enum SnsStatus
		{
			NoConnection,
			GetUserInfoFailed,
			GetFriendsInfoFailed,
			Success,
		}
		
		/// <summary>
		/// Set in OnRegistered and nulled in OnUnregistering.
		/// </summary>
		private WELVIVIK.Toy							toy;
		/// <summary>
		/// Extra key/value data passed to ShowPlate and ShowHelpCenter; "npsn" is added on login,
		/// and the whole set is cleared with the user information.
		/// </summary>
		private NPCSInfo							csInfo = new NPCSInfo();
		/// <summary>
		/// Set true only by a successful OnGetUserInfo; cleared at once by Logout, by a successful
		/// OnLogout and by an account change.
		/// </summary>
		private bool								logined;
		/// <summary>
		/// Blocks a second account menu while one is open; OnConnectAccount clears it first thing,
		/// whatever the result.
		/// </summary>
		private bool								isConnectAccount;
		/// <summary>
		/// Lets Login skip EnterToy and go straight to a guest login; OnLogout and an account
		/// change reset it.
		/// </summary>
		private bool								isToyEntered;
		/// <summary>
		/// Local cache only: filled by OnSnsConnected, emptied per type by OnSnsDisconnected, and
		/// cleared entirely in ClearUserInformation.
		/// </summary>
		private HashSet<NPSnsType>					connectedSns = new HashSet<NPSnsType>();
		
		public bool IsMaintenance			{ get; protected set; }
		/// <summary>
		/// Also asks the SDK for the login type, so logined being true while the SDK reports
		/// NPLoginNone still counts as not logged in.
		/// </summary>
		public bool IsLogined				{ get { return logined && CurrentLoginType != NPLoginType.NPLoginNone; } }
		public bool IsGuest				{ get { return logined && CurrentLoginType == NPLoginType.NPLoginGuest; } }
		public NPLoginType CurrentLoginType	{ get { return toy.GetLoginType(); } }
		public AuthStep CurrentAuthStep	=> authStep;
		public string Npsn					{ get; protected set; }
		public string WelvivikCode				{ get; protected set; }
		public string NpToken				{ get; protected set; }
		public string NpUserName			{ get; protected set; }
		public NPCountry Country				{ get { return toy.GetCountry(); } }
		public string CountryCode			{ get { return toy.GetCountryLetterCode(); } }
		public NPLocale Locale				{ get { return toy.GetLocale(); } }
		public string PushSenderId			{ get; set; }
		public bool AllowGuest				{ get; set; }
		public bool AllowPushService			{ get; set; }
		/// <summary>
		/// When it differs from the enum default, it replaces the per-platform choice whenever an
		/// auth-crash error forces a new login.
		/// </summary>
		public NPLoginType ForceLoginType	{ get; set; }		// Login fail problem

		/// <summary>
		/// On Android, Facebook and Google become the default login types. PushInit registers here
		/// only if AllowPushService is already true, and it is called again after each successful
		/// login.
		/// </summary>
		public override void OnRegistered()
		{
			toy = WELVIVIK.Toy.Instance;

			if (UnityPlatform.IsAndroid)
			{
				var options = new NPOptions();
				var list = new List<NPLoginType>();

				list.Add(NPLoginType.NPLoginFacebook);
				list.Add(NPLoginType.NPLoginGoogle);

				options.DefaultLoginTypeList = list;

				toy.SetOptions(options);
			}

			PushInit();
			ResetBadgeCount();
		}

		public override void OnUnregistering()
		{
			toy = null;
		}

		/// <summary>
		/// Unlike Login, this checks neither IsLogined nor authStep. A failed EnterToy is reported
		/// as OnLoadingLoginFailed, and a success goes straight to GetUserInfo.
		/// </summary>
		public void LoginOnLoading()
		{
			authStep = AuthStep.EnterToy;
			toy.EnterToy(r => OnEnterToyOnLoading(r));
		}

		/// <summary>
		/// Returns false without sending anything when already logged in (unless force is set) or
		/// when another auth step is running. True means a request was sent, and the outcome is
		/// reported through LoginFinished.
		/// </summary>
		public bool Login(bool force = false)
		{
			if (IsLogined && !force)
			{
				UnityEngine.Debug.Log("ToyModule.Login: IsLogined");
				return false;
			}

			if (authStep != AuthStep.None)
			{
				UnityEngine.Debug.LogFormat("ToyModule.Login: authStep is {0}", authStep);
				return false;
			}

			UnityEngine.Debug.LogFormat("ToyModule.Login: {0}", authStep);

			// Guest로 바로 로그인하지 않고 EnterToy를 먼저한다. 로그인 중 WiFi가 끊기는 경우,
			// 2400 : Failed to get start & notice message. 같은 코드 실패가 Enter Toy에서 일어난다.
			// Enter Toy까지 했으면 바로 로그인하도록 수정.
			if (isToyEntered && AllowGuest)
			{
				// isToyEntered is cleared by a successful OnLogout, so a Login after a logout goes
				// through EnterToy again.
				authStep = AuthStep.Login;
				ToyLogin(NPLoginType.NPLoginGuest);
			}
			else
			{
				// Set before the call so that the crash branch in OnGetUserInfo knows the request
				// started from EnterToy.
				authStep = AuthStep.EnterToy;
				toy.EnterToy(r => OnEnterToy(r));
			}

			return true;
		}
		
		/// <summary>
		/// Only a logged-in guest can open the menu, which links the guest to another account; the
		/// result arrives in OnConnectAccount.
		/// </summary>
		public bool ShowAccountMenu()
		{
			if (isConnectAccount)
				return false;

			if (!logined || CurrentLoginType != NPLoginType.NPLoginGuest)
				return false;

			isConnectAccount = true;
			toy.ShowAccountMenu(r => OnConnectAccount(r));
			return true;
		}

		public bool ShowAccountMenu(NPSnsType snsType)
		{
			if (isConnectAccount)
				return false;

			if (!logined || CurrentLoginType != NPLoginType.NPLoginGuest)
				return false;

			// Narrows the menu's default login list to the requested SNS; for types other than
			// Facebook or Twitter the list is left empty.
			var options = new NPOptions();
			var list = new List<NPLoginType>();

			if (snsType == NPSnsType.NPSnsFacebook)
				list.Add(NPLoginType.NPLoginFacebook);
			else if (snsType == NPSnsType.NPSnsTwitter)
				list.Add(NPLoginType.NPLoginTwitter);

			options.DefaultLoginTypeList = list;

			toy.SetOptions(options);

			isConnectAccount = true;
			toy.ShowAccountMenu(r => OnConnectAccount(r));
			return true;
		}

		public void Logout()
		{
			// Only logined is cleared here; OnLogout clears the other user state when the SDK
			// reports success or an auth-crash error.
			logined = false;				// If the crash occurs in log out OS, set logined to false.
			toy.Logout(r => OnLogout(r));
		}

		public void ShowPlate()
		{
			// Passes 0 on Android and 1 on every other platform, together with csInfo.
			var gameObject = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? 0 : 1;
			toy.ShowPlate(gameObject, csInfo);
		}

		public void SetLocale(NPLocale npLocale)
		{
			// No call is made in the editor or in standalone builds.
			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
				toy.SetLocale(npLocale);
		}

		#region Utility

		/// <summary>
		/// Compares the int value of the code with MAINTENANCE_ERROR_CODE.
		/// </summary>
		public bool IsMaintenanceError(NPErrorCode errorCode) => (int)errorCode == MAINTENANCE_ERROR_CODE;
		
		/// <summary>
		/// True for exactly five connection-related codes and false for every other code.
		/// </summary>
		public bool IsNetworkError(NPErrorCode errorCode) =>
			errorCode == NPErrorCode.NPNetworkConnectionCannotEstablished ||
		    errorCode == NPErrorCode.NPNetworkConnectionDelayIsTooLong ||
		    errorCode == NPErrorCode.NPNetworkConnectionFailed ||
		    errorCode == NPErrorCode.NPNetworkConnectionLost ||
		    errorCode == NPErrorCode.NPNetworkConnectionInvalidServerResponse;

		#endregion Utility

		public void ShowBanner(int groupCode)
		{
			// Each SDK callback is forwarded to the matching public handler, which dispatches a
			// banner message.
			toy.ShowBanner(groupCode,
		                   str => OnBannerClick(str),
		                   result => OnBannerFailed(result),
		                   () => OnBannerDismiss());
		}

		public void AddCsInfo(string key, string value)
		{
			// AddOrUpdate replaces the value of a key that is already present.
			csInfo.AddOrUpdate(key, value);
		}

		public void ReserveLocalPush(NPNotificationData notiData)
		{
			toy.DispatchLocalPush(notiData);
		}

		public void ReserveLocalPush(List<NPNotificationData> notiList)
		{
			toy.DispatchLocalPush(notiList);
		}

		public void ReserveLocalPush(int notificationID, string message, string meta = null)
		{
			// Null or empty messages are dropped; an all-zero time with LOCAL_PUSH_TYPE_NOW asks
			// for immediate delivery, and a null meta becomes an empty string.
			if (message.IsNullOrEmpty())
				return;

			var npNotificationTime = new NPNotificationTime(0, 0, 0, 0, 0, 0);
			var npNotificationData = new NPNotificationData(notificationID, message, meta ?? string.Empty, npNotificationTime, NPAccount.LOCAL_PUSH_TYPE_NOW);
		
			ReserveLocalPush(npNotificationData);
		}

		public void ReserveLocalPush(int notificationID, string message, TimeSpan span, string meta = null)
		{
			if (message.IsNullOrEmpty())
				return;

			// Only the days, hours, minutes and seconds of the span fill the last four time slots,
			// and milliseconds are dropped; for example, a span of 1 day 2:30:15 gives (0, 0, 1,
			// 2, 30, 15) with LOCAL_PUSH_TYPE_AFTER.
			var npNotificationTime = new NPNotificationTime(0, 0, span.Days, span.Hours, span.Minutes, span.Seconds);
			var npNotificationData = new NPNotificationData(notificationID, message, meta ?? string.Empty, npNotificationTime, NPAccount.LOCAL_PUSH_TYPE_AFTER);
		
			ReserveLocalPush(npNotificationData);
		}

		public void ReserveLocalPush(int notificationID, string message, DateTime date, string meta = null)
		{
			if (message.IsNullOrEmpty())
				return;

			// Passes the DateTime fields unchanged, with no time-zone conversion, as an absolute
			// time with LOCAL_PUSH_TYPE_ON.
			var npNotificationTime = new NPNotificationTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
			var npNotificationData = new NPNotificationData(notificationID, message, meta ?? string.Empty, npNotificationTime, NPAccount.LOCAL_PUSH_TYPE_ON);

			ReserveLocalPush(npNotificationData);
		}

		public void CancelLocalPush(int id)
		{
			toy.cancelLocalPush(id);
		}

		public void CancelLocalPush(int[] ids)
		{
			toy.cancelLocalPush(ids);
		}

		public void CancelAllLocalPush()
		{
			toy.cancelAllLocalPush();
		}

		public void CheckSnsConnected()
		{
			// Guests are skipped. For other users, OnGetSnsConnection adds each SNS the SDK
			// reports as connected.
			if (CurrentLoginType == NPLoginType.NPLoginGuest)
				return;

			toy.GetSnsConnectionStatus(r => OnGetSnsConnection(r));
		}

		public void GetSnsUserInfo(NPSnsType snsType)
		{
			// Only Facebook is handled; any other type returns without a request.
			if (snsType != NPSnsType.NPSnsFacebook)
				return;

			toy.GetSnsUserInfo(snsType, r => OnGetSnsUserInfoFaceBook(r));
		}

		public void GetSnsFriendsStart(NPSnsType snsType, string userId, string filter)
		{
			// Starts a new paged request: the retry budget is reset, the cursor goes back to 0,
			// and a new message replaces any list still being gathered.
			ResetRetryCount();

			hasNext = 0;
			friendFilter = filter;
				
			facebookFriendsReceivedMsg = new FacebookFriendsReceived { FacebookId = userId };

			toy.GetFriends(snsType, hasNext, friendFilter, r => OnGetFriendListFaceBook(r));
		}

		// Only use OnGetFriendListFaceBook, not else.
		public void GetSnsFriendsContinue(NPSnsType snsType)
		{
			// Reuses the cursor and filter left by the last page, so GetSnsFriendsStart must have
			// run first to create the message being filled.
			toy.GetFriends(snsType, hasNext, friendFilter, r => OnGetFriendListFaceBook(r));
		}

		public bool IsSnsConnected(NPSnsType snsType)
		{
			// Reads only the local cache and never asks the SDK.
			return connectedSns.Contains(snsType);
		}

		public bool ConnectToSns(NPSnsType snsType)
		{
			if (!IsLogined)
				return false;

			// A guest cannot connect an SNS directly, so it is sent to the account-link menu
			// limited to that SNS.
			if (CurrentLoginType == NPLoginType.NPLoginGuest)
				return ShowAccountMenu(snsType);

			if (IsSnsConnected(snsType))
				return false;

			toy.SnsConnect(snsType, r => OnSnsConnected(snsType, r.errorCode));

			return true;
		}

		public bool DisconnectFromSns(NPSnsType snsType)
		{
			if (!IsLogined)
				return false;

			if (!IsSnsConnected(snsType))
				return false;

			// Disconnecting the SNS the player logged in with means logging out, so the call
			// returns true and the result arrives as LogoutFinished, not AccountUnlinkResult.
			if (snsType == NPSnsType.NPSnsFacebook && CurrentLoginType == NPLoginType.NPLoginFacebook)
			{
				Logout();
				return true;
			}

			if (snsType == NPSnsType.NPSnsTwitter && CurrentLoginType == NPLoginType.NPLoginTwitter)
			{
				Logout();
				return true;
			}

			return SnsDisconnect(snsType);
		}

		public bool SnsDisconnect(NPSnsType snsType)
		{
			// Unlike DisconnectFromSns, this skips the login and login-type checks and only needs
			// the type to be in the local cache.
			if (!IsSnsConnected(snsType))
				return false;

			toy.SnsDisconnect(snsType, r => OnSnsDisconnected(snsType, r.errorCode));

			return true;
		}

		public void UnregisterService()
		{
			// The result is handled like a logout, so success clears all local user state.
			toy.UnregisterService(r => OnLogout(r));
		}
		
		public void BillingRequestProducts(List<string> products)
		{
			// Keeps the list so that the parameterless overload can retry it; a new explicit
			// request also resets the shared retry budget.
			ResetRetryCount();

			billingRequestList = products;
			toy.BillingRequestProducts(products, r => OnBillingRequestProducts(r));
		}

		public void BillingRequestProducts()
		{
			// Does nothing until the list overload has stored a request.
			if (billingRequestList == null)
				return;

			toy.BillingRequestProducts(billingRequestList, r => OnBillingRequestProducts(r));
		}

		public void BillingPayment(string userId, string itemId)
		{
			var info = new NXPPaymentInfo(itemId);

			// The meta data carries userId and the current Npsn, which is null before the first
			// login and empty after a logout; the service payload is sent empty.
			info.Meta = new Dictionary<string, string>();							// getMetaData()
			info.Meta.Add("userId", userId);
			info.Meta.Add("npsn", Npsn);

			info.ServicePayload = new Dictionary<string, string>();					// getPayloadData()

			toy.BillingPayment(info, r => OnBillingPayment(r));
		}

		public void BillingRestore()
		{
			toy.BillingRestore(r => OnBillingRestore(r));
		}

		public void ShowHelpCenter()
		{
			toy.ShowHelpCenter(csInfo);
		}

		public void GetPushPolicy()
		{
			// The result goes to OnGetPushPolicy.
			toy.GetPushPolicy(r => OnGetPushPolicy(r));
		}

		public void SendFunnel(string name)
		{
			// The log line is always written, but the funnel reaches the SDK only in
			// non-standalone player builds.
			UnityEngine.Debug.Log("FUNNEL: " + name);

			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
				toy.SendFunnel(name);
		}

		public bool IsAvailableOfferwall()
		{
			// Always false in the editor.
			if (UnityPlatform.IsPlayer)
				return toy.IsAvailableOfferwall();

			return false;
		}

		public void ShowOfferwall()
		{
			toy.ShowOfferwall(r=>
			{
				// Only closes of the "offerwall" screen are forwarded; other close callbacks are
				// dropped.
				if(r.screenName.Equals("offerwall") == true)
				{
					OnOfferwallClosed(r);
				}
			});
		}

		public void ResetBadgeCount()
		{
			// Not supported on STANDALONE platform.
			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
				toy.ResetBadgeCount(0);
		}
	}

	public partial class ToyModule : Module
	{
		/// <summary>
		/// Starts as None, the default enum value, so the first Login call is allowed.
		/// </summary>
		private ToyModule.AuthStep								authStep;
		//
		private void LoginFailed(int errorCode)
		{
			// IsMaintenance is assigned on every failure, so a later failure with a different code
			// clears it again.
			IsMaintenance = errorCode == MAINTENANCE_ERROR_CODE;
			LoginFinished msg = new LoginFinished(){ ErrorCode = (NPErrorCode)errorCode, Step = authStep};
			authStep = AuthStep.None;
			msg.DispatchResult(false);
		}
		
		// Retry

		[Managed]
		private Chore retryChore;
		/// <summary>
		/// Shared by the Facebook user-info retry, friend-page retries and product-request retries;
		/// GetSnsFriendsStart, BillingRequestProducts(list) and OnSnsConnected reset it.
		/// </summary>
		private int retryCount;
		//
		private const float RETRY_DELAY			= 10f;
		private const int MAX_RETRY_COUNT		= 5;

		//
		private bool DelayedRetry(float delay, Action action)
		{
			// The count goes up before the check, so with a limit of 5 the first five calls may
			// schedule a retry and the sixth returns false. A call made while a chore is still
			// pending also uses up one count and returns false.
			if (++retryCount > MAX_RETRY_COUNT)
				return false;

			if (retryChore == null || retryChore.IsDone)
			{
				// A finished chore is cleaned up before a new one takes its place in the managed
				// field.
				Smart.Cleanup(ref retryChore);
				retryChore = Chore.Execute(DelayedRetryChore, delay, action);
				return true;
			}

			return false;
		}
		
		private void ResetRetryCount()
		{
			retryCount = 0;
		}
		
		// Retry in coroutine

		private IEnumerator DelayedRetryChore(float delay, Action action)
		{
			// Waits the given number of seconds and then runs the action once; a delay of 0 is
			// still passed to WaitFor.Seconds.
			yield return WaitFor.Seconds(delay);

			action();
		}

		//
		private void ClearUserInformation()
		{
			// Leaves WelvivikCode, logined and isToyEntered untouched; callers reset the flags
			// themselves.
			Npsn = string.Empty;
			NpToken = string.Empty;
			NpUserName = string.Empty;

			csInfo.Clear();
			connectedSns.Clear();
		}
		//
		#region 최초 로딩때 EnterToy 성공, 실패
		//
		private void OnEnterToyOnLoading(NXPToyResult res)
		{
			// On success, authStep stays EnterToy, so an auth-crash error from the following
			// GetUserInfo makes OnGetUserInfo start a login.
			if (res.errorCode == 0)
			{
				isToyEntered = true;
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else
			{
				authStep = AuthStep.None;															//
				new OnLoadingLoginFailed().Dispatch();
			}
		}
		//
		#endregion 최초 로딩때 EnterToy 성공, 실패
		//
		#region 로그인절차 - EnterToy
		//
		private void OnEnterToy(NXPToyResult res)
		{
			// Maintenance shows banner group 7 and then fails the login, which sets IsMaintenance.
			if (res.errorCode == MAINTENANCE_ERROR_CODE)
			{
				ShowBanner(7);
				LoginFailed(res.errorCode);
			}
			else if (res.errorCode == 0)
			{
				isToyEntered = true;
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else if (toy.IsAuthCrashError(res.errorCode))
			{
				// An auth-crash error still counts as entered, and recovery starts a fresh login.
				isToyEntered = true;

				// Login fail problem

				if (ForceLoginType != default(NPLoginType))
				{
					// The step is set to Guest whatever type ForceLoginType holds.
					ToyLogin(ForceLoginType);
					authStep = AuthStep.Guest;
				}
				else
				{
					// Android uses the SDK's default login, with the types set in OnRegistered,
					// and iOS uses a guest login. On other platforms no request is sent and
					// authStep keeps its value.
					if (UnityPlatform.IsAndroid)
					{
						ToyLogin();
						authStep = AuthStep.Login;
					}
					else if (UnityPlatform.IsIOS)
					{
						ToyLogin(NPLoginType.NPLoginGuest);
						authStep = AuthStep.Guest;
					}
				}
			}
			else
			{
				LoginFailed(res.errorCode);
			}
		}
		//
		private void ToyLogin()
		{
			// With no type given, the SDK picks how to log in.
			toy.Login(r => OnLogin(r));
		}
		//
		private void ToyLogin(NPLoginType type)
		{
			toy.Login(type, r => OnLogin(r));
		}
		//
		private void PushInit()
		{
			// Called at registration, after successful logins, after user recovery and after an
			// account change; it does nothing while AllowPushService is false.
			if (AllowPushService)
				toy.PushInit(json => OnRecvNotification(json), PushSenderId);
		}
		//
		#endregion 로그인절차 - EnterToy
		//
		#region 로그인절차 - 로그인
		//
		private void OnLogin(Auth.NXPToyLoginResult res)
		{
			// Success or a token-based guest login leads to GetUserInfo, a missing entry code
			// leads to RecoverUser, and auth-crash or authentication-failed codes start a new
			// login using the same platform rules as OnEnterToy.
			if (res.errorCode == (int)NPErrorCode.NPNoError ||
				res.errorCode == (int)NPErrorCode.NPGuestLoginWithToken)	// The guest account is created/updated using a login token. (Guest)
			{
				PushInit();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else if (res.errorCode == (int)NPErrorCode.WELVIVIKEntryCodeNotFound)	// Mark OnRecoverUser on request
			{
				RecoverUser();
			}
			else if (toy.IsAuthCrashError(res.errorCode) ||
				res.errorCode == (int)NPErrorCode.NPAuthenticationFailed)
			{
				// Login fail problem

				if (ForceLoginType != default(NPLoginType))
				{
					ToyLogin(ForceLoginType);
					authStep = AuthStep.Guest;
				}
				else
				{
					if (UnityPlatform.IsAndroid)
					{
						ToyLogin();
						authStep = AuthStep.Login;
					}
					else if (UnityPlatform.IsIOS)
					{
						ToyLogin(NPLoginType.NPLoginGuest);
						authStep = AuthStep.Guest;
					}	
				}
			}
			else
			{
				LoginFailed(res.errorCode);
			}
		}
		//
		#endregion 로그인절차 - 로그인
		//
		#region 로그인절차 - GetUserInfo
		//
		private void OnGetUserInfo(Auth.NXPToyUserInfoResult res)
		{
			// Only this path sets logined and the user fields. Npsn arrives as a number and is
			// stored as a string, because friend filtering and BillingPayment compare or send that
			// string form.
			if (res.errorCode == 0)
			{
				logined = true;

				Npsn = res.result.npsn.ToString();
				WelvivikCode = res.result.welvivikCode;
				NpToken = res.result.npToken;
				NpUserName = res.result.npsnUserInfo.name;
				
				AddCsInfo("npsn", Npsn);

				LoginFinished msg = new LoginFinished(){ ErrorCode = (NPErrorCode)res.errorCode, Step = authStep};
				// The message takes the current authStep before the reset below.
				msg.DispatchResult(true);
				authStep = AuthStep.None;

				// Register Push Again
				PushInit();

				// Refreshes connectedSns from the server after every successful login.
				CheckSnsConnected();
			}
			else if (toy.IsAuthCrashError(res.errorCode))
			{
				// Example on Android: a crash after EnterToy starts ToyLogin() with step Login;
				// another crash here moves the step to Guest and tries a guest login if AllowGuest
				// is set; a crash after that reaches the final branch and fails the login.
				if (authStep == AuthStep.EnterToy)
				{
					if (ForceLoginType != default(NPLoginType))
					{
						ToyLogin(ForceLoginType);
						authStep = AuthStep.Guest;
					}
					else
					{
						if (UnityPlatform.IsAndroid)
						{
							ToyLogin();
							authStep = AuthStep.Login;
						}
						else if (UnityPlatform.IsIOS)
						{
							ToyLogin(NPLoginType.NPLoginGuest);
							authStep = AuthStep.Guest;
						}	
					}
				}
				else if (authStep == AuthStep.Login)
				{
					// 이 부분 안타도 되지만, 타지 않을 수도 있으니까.
					authStep = AuthStep.Guest;
					if (AllowGuest)
						ToyLogin(NPLoginType.NPLoginGuest);
					else
						LoginFailed(res.errorCode);
				}
				else
				{
					LoginFailed(res.errorCode);
				}
			}
			else
			{
				LoginFailed(res.errorCode);
			}
		}
		//
		#endregion 로그인절차 - GetUserInfo
		//
		#region 로그인절차 - 로그아웃
		//
		private void OnLogout(NXPToyResult result)
		{
			// An auth-crash error counts as a successful logout. On any other error the local
			// state is kept, but LogoutFinished is still dispatched with false.
			bool isAuthCrashError = toy.IsAuthCrashError(result.errorCode);
			bool isSucceeded = result.errorCode == (int)NPErrorCode.NPNoError || isAuthCrashError;
			
			if (isSucceeded)
			{
				logined = false;
				isToyEntered = false;

				ClearUserInformation();
			}

			new LogoutFinished(){ ErrorCode = (NPErrorCode)result.errorCode, Result = result }.DispatchResult(isSucceeded);
		}
		//
		private void RecoverUser()
		{
			// Its result goes to OnRecoverUser, which either continues to GetUserInfo or fails the
			// login.
			toy.RecoverUser(r => OnRecoverUser(r));
		}
		//
		private void OnRecoverUser(NXPResult res)
		{
			if (res.errorCode == 0)
			{
				PushInit();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else
			{
				LoginFailed(res.errorCode);
			}
		}
		//
		#endregion 로그인절차 - 로그아웃
		//
		#region 로그인절차 - 게스트계정연동
		//
		private void OnConnectAccount(Auth.NXPToyLoginResult res)
		{
			// Cleared before the result is checked so that the menu can be opened again even after
			// an error.
			isConnectAccount = false;

			if (res.errorCode != 0)
			{
				new AccountLinkResult { Result = false }.Dispatch();
				return;
			}

			// A Change result means the SDK switched to another account: local state is cleared
			// and GetUserInfo runs again, which sets logined back to true and dispatches
			// LoginFinished with whatever authStep then holds.
			if (res.result.loginResultType == (int)NXPLoginResultType.NXPLoginResultTypeChange)
			{
				logined = false;
				isToyEntered = false;

				ClearUserInformation();
				new AccountChanged().Dispatch();

				PushInit();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else
			{
				new AccountLinkResult { Result = true }.Dispatch();
				CheckSnsConnected();
			}
		}

		//
		#endregion 로그인절차 - 게스트계정연동
		//
		// SNS
		#region 프로그램최초시작후 - SNS연동상태조회
		//
		private void OnGetSnsConnection(Social.NXPToyAuthConnectionStatusListResult res)
		{
			// Only adds entries to the cache and never removes them; names are compared
			// case-sensitively with "facebook" and "twitter", and any other name is ignored.
			if (res.errorCode == 0)
			{
				List<Social.NXPToyAuthConnectionStatus> datas = res.result.list;
				for (int i = 0; i < datas.Count; i++)
				{
					Social.NXPToyAuthConnectionStatus data = datas[i];

					// Facebook
					if (data.name.Equals("facebook"))
					{
						// Each connected SNS goes through OnSnsConnected, so it also sends an
						// AccountLinkResult of true and, for Facebook, fetches the user info.
						if (data.isConnect == 1)	// 1 == connect // 0 == disconnect
						{
							OnSnsConnected(NPSnsType.NPSnsFacebook, res.errorCode);
						}
					}
					// Twitter
					else if (data.name.Equals("twitter"))
					{
						if (data.isConnect == 1)	// 1 == connect // 0 == disconnect
						{
							OnSnsConnected(NPSnsType.NPSnsTwitter, res.errorCode);
						}
					}
				}
			}
		}
		//
		#endregion 프로그램최초시작후 - SNS연동상태조회
		//
		#region 1) 플레이어 -> SNS 연동
		//
		private void OnSnsConnected(NPSnsType snsType, int errorCode)
		{
			// The retry budget is reset for the user-info fetch that follows; GetSnsUserInfo
			// ignores Twitter.
			if (errorCode == 0)
			{
				ResetRetryCount();

				connectedSns.Add(snsType);
				GetSnsUserInfo(snsType);
			}

			new AccountLinkResult { Result = errorCode == 0 }.Dispatch();
		}
		//
		#endregion 1) 플레이어 -> SNS 연동
		//
		#region 2) 플레이어 -> SNS 연동해제
		//
		private void OnSnsDisconnected(NPSnsType snsType, int errorCode)
		{
			// On an error the cache entry is kept and AccountUnlinkResult carries false.
			if (errorCode == 0)
			{
				connectedSns.Remove(snsType);
			}

			new AccountUnlinkResult { Result = errorCode == 0 }.Dispatch();
		}
		//
		#endregion 2) 플레이어 -> SNS 연동해제
		//

		private FacebookFriendsReceived			facebookFriendsReceivedMsg;
		/// <summary>
		/// A single instance is reused, and each dispatch overwrites its UserInfo.
		/// </summary>
		private FacebookUserInfoReceived			facebookUserInfoReceivedMsg = new FacebookUserInfoReceived();

		/// <summary>
		/// Paging cursor from the last friends page; 1 means more pages remain, and the value is
		/// also passed back to the SDK as the paging argument.
		/// </summary>
		private int hasNext;
		private string friendFilter;

		#region 2013.06.12 사용, 3) 플레이어 -> SNS -> 상대방 정보 수집
		//
		private void OnGetSnsUserInfoFaceBook(Auth.NXPToyUserInfoResult res)
		{
			// 사용자 정보 가져오기가 실패하면, 친구목록을 가져오지 못함.
			if (res.errorCode == 0)
			{
				// The friend fetch starts with the user's SubId before the user-info message goes
				// out. A failure is retried every 10 seconds until the shared retry budget runs
				// out.
				FacebookUserInfo userInfo = new FacebookUserInfo(res.result.npsnUserInfo);
				GetSnsFriendsStart(NPSnsType.NPSnsFacebook, userInfo.SubId, NPAccount.FRIEND_FILTER_TYPE_FRIENDS);
				//
				facebookUserInfoReceivedMsg.UserInfo = userInfo;
				facebookUserInfoReceivedMsg.Dispatch();
			}
			else
			{
				DelayedRetry(RETRY_DELAY, () => GetSnsUserInfo(NPSnsType.NPSnsFacebook));
			}
		}
		//
		private void OnGetFriendListFaceBook(Social.NXPToyFriendsResult res)
		{
			// Entries are kept only if their Npsn is new and differs from the player's own. For
			// example, pages holding Npsn 10, 11 and then 11, 12 give 10, 11, 12; if the player's
			// Npsn is "12", the result is 10, 11.
			if (res.errorCode == 0)
			{
				hasNext = res.result.hasNext;
				List<Auth.NXPToyUserInfo> friendsList = res.result.friends;

				// 추가했을 때 중복된 Npsn이 있으면 추가하지 않는다.
				UnityEngine.Debug.LogFormat("ToyModule.OnGetFriendListFaceBook: count={0} hasNext={1}", friendsList.Count, hasNext);
				for (int i = 0; i < friendsList.Count; i++)
				{
					bool same = false;

					FacebookUserInfo userInfo = new FacebookUserInfo(friendsList[i]);

					foreach (var u in facebookFriendsReceivedMsg.Friends)
					{
						if (u.Npsn == userInfo.Npsn)
						{
							same = true;
							break;
						}
					}
					
					// The player is recognised by comparing the friend's Npsn as a string with the
					// stored Npsn string.
					if(!same && userInfo.Npsn.ToString() != Npsn)facebookFriendsReceivedMsg.Friends.Add(userInfo);
				}

				// A failed page is retried from the same cursor; once DelayedRetry refuses, no
				// friends message is sent for that request.
				if (hasNext == 1)
					GetSnsFriendsContinue(NPSnsType.NPSnsFacebook);
				else
					facebookFriendsReceivedMsg.Dispatch();
			}
			else
			{
				DelayedRetry(RETRY_DELAY, () => GetSnsFriendsContinue(NPSnsType.NPSnsFacebook));
			}
		}
		//
		#endregion 2013.06.12 사용, 3) 플레이어 -> SNS -> 상대방 정보 수집
		//
		#region Billing

		private List<string>			billingRequestList;
		
		//

		private void OnBillingRequestProducts(Store.NXPToyRequestProductsResult result)
		{
			// Products whose valid flag is not 1 are left out. On error the stored list is
			// requested again with no delay, as long as the shared budget allows.
			if (result.errorCode == 0)
			{
				List<Store.NXPToyBillingProduct> datas = result.result.products;
				List<ProductInfo> productInfoList = new List<ProductInfo>();

				for (int i = 0; i < datas.Count; i++)
				{
					Store.NXPToyBillingProduct data = datas[i];
					if (data.valid == 1)
					{
						productInfoList.Add(new ProductInfo(data));
					}
				}

				new ToyProductInfoUpdated() { ToyProducts = productInfoList }.Dispatch();
			}
			else
			{
				DelayedRetry(0, () => BillingRequestProducts());
			}
		}

		private void OnBillingPayment(Store.NXPToyBillingResult res)
		{
			if (res.errorCode == 0)
			{
				// Only the first transaction of a successful payment is examined.
				Store.NXPToyBillingTransaction transaction = res.result.billingTransactions[0];
				
				if (transaction.state == Store.NXPToyBillingTransaction.State.Purchased)
				{
					new BillingResult
					{
						Result = res,
						ErrorCode = (NPErrorCode)res.errorCode,
						Information = new BillingInformation
						{
							ProductId = transaction.productId,
							StampToken = transaction.stampToken,
							ServicePayload = transaction.servicePayload,
						}
					}.Dispatch();
				}
				else
				{
					new BillingResult { Result = res, ErrorCode = (NPErrorCode)res.errorCode }.Dispatch();
				}
			}
			else
			{
				new BillingResult { Result = res, ErrorCode = (NPErrorCode)res.errorCode }.Dispatch();
			}
		}

		private void OnBillingRestore(Store.NXPToyBillingResult res)
		{
			if (res.errorCode == 0)
			{
				List<Store.NXPToyBillingTransaction> transactionList = res.result.billingTransactions;
				List<BillingInformation> informationList = new List<BillingInformation>();
				BillingRestoreResult result = new BillingRestoreResult { Result = res, ErrorCode = (NPErrorCode)res.errorCode, Informations = informationList };
				
				// An empty transaction list and a list with no Purchased transaction both send an
				// empty Informations list.
				if (transactionList.Count == 0)
				{
					result.Dispatch();
				}
				else
				{
					for (int i = 0; i < transactionList.Count; i++)
					{
						Store.NXPToyBillingTransaction transaction = transactionList[i];
						// Transactions in any other state are skipped.
						if (transaction.state == Store.NXPToyBillingTransaction.State.Purchased)
						{
							informationList.Add(new BillingInformation
							{
								ProductId = transaction.productId,
								StampToken = transaction.stampToken,
								ServicePayload = transaction.servicePayload,
							});
						}
					}

					result.Dispatch();
				}
			}
			else
			{
				new BillingRestoreResult { Result = res, ErrorCode = (NPErrorCode)res.errorCode }.Dispatch();
			}
		}

		#endregion Billing

		private void OnOfferwallClosed(Promotion.NXPToyCloseResult res)
		{
			new OfferwallClosed () { Result = res }.Dispatch();
		}
		
		private void OnGetPushPolicy(Auth.NXPToyGetPushPolicyResult res)
		{
			if (res.errorCode == 0)
			{
				NXPPushPolicies policies = res.result.policies;
				
				if (policies != null)
				{
					bool adPolicyEnable = policies.GetAdPolicy().Enable;
					bool nightPolicyEnable = policies.GetNightPolicy().Enable;

					ReadOnlyCollection<NXPPushPolicy> policyList = policies.GetGamePolicyList();
					for (int i = 0; i < policyList.Count; i++)
					{
						NXPPushPolicy p = policyList[i];

						string key = p.Key;
						string name = p.Name;
						bool enable = p.Enable;
					}
				}
			}
		}

		// JSONClass ==> SimpleJSON.JSONNode
		public void OnRecvNotification(SimpleJSON.JSONNode recvNotification)
		{
			// Public because PushInit passes it to the SDK as the push callback.
			new NotificationReceived { ReceiveNotification = recvNotification }.Dispatch();
		}
		//
		public void OnBannerClick(string landInfo)
		{
			// landInfo is forwarded unchanged from the banner click.
			new BannerClicked { LandInfo = landInfo }.Dispatch();
		}

		public void OnBannerFailed(NXPToyResult result)
		{
			// Forwards the banner failure result unchanged.
			new BannerFailed { Result = result }.Dispatch();
		}

		public void OnBannerDismiss()
		{
			new BannerDismissed().Dispatch();
		}
	}
}
