/*
 * A singleton component, created on first use, that passes each SDK call to ToyNative.Call as a
 * request name plus JSON arguments. Request serves calls with a callback: it makes the native call
 * and parses the reply at once, but queues the building of the typed result and the callback for
 * Update. Call serves calls answered inline and returns only the reply's result node. Arguments
 * are built with NXPJSONStringBuilder, mostly as one-key objects through Args.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using TOYSDK;
using UnityEngine;
using WELVIVIK.Auth;
using WELVIVIK.Promotion;
using WELVIVIK.Social;
using WELVIVIK.Store;

namespace WELVIVIK
{
	// The SDK's entry: hands each request to the native side and gives its answer, built into the result class,
	// to the callback on a later frame, as the native side's messages reach the game.
	public class Toy : MonoBehaviour
	{
		private static Toy instance;

		private Queue<Action> answers = new Queue<Action>();

		public static Toy Instance
		{
			get
			{
				// A new GameObject hosts the component so that Update runs. DontDestroyOnLoad
				// keeps it, and its queue of answers, across scene loads.
				if (instance == null)
				{
					GameObject go = new GameObject("Toy");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<Toy>();
				}
				return instance;
			}
		}

		private void Update()
		{
			// The count is taken before draining, so an answer queued by a callback during this
			// loop waits for the next frame instead of extending this one.
			for (int n = answers.Count; n > 0; n--)
				answers.Dequeue()();
		}

		private void Request<T>(NPRequestTypeTag tag, String args, Action<T> callback) where T : NXPResult
		{
			// The tag's enum name, such as "GetFriends", is the request name. The native call and
			// parsing happen at once; only result building and the callback are deferred.
			JSONNode answer = JSON.Parse(ToyNative.Call(tag.ToString(), args));
			answers.Enqueue(() =>
			{
				T result = NXPResultBuilder.GenerateResult<T>(answer);
				// The tag is set from this request after building, overriding whatever the answer
				// carried.
				result.requestTag = tag;
				// A null callback is allowed: the answer is still built and then dropped.
				if (callback != null)
					callback(result);
			});
		}

		// a call the native side answers at once: the answer's result
		private JSONNode Call(String request, String args = null)
		{
			JSONNode answer = JSON.Parse(ToyNative.Call(request, args));
			// Only the result node reaches the caller; GetLoginType, for example, reads it as an
			// int.
			return answer["result"];
		}

		private static String Args(String key, System.Object value)
		{
			// For example, Args("count", 3) gives {"count":3}, and Args("locale", NPLocale.KO_KR)
			// gives {"locale":1} because enums are written as numbers.
			return new NXPJSONStringBuilder().append(key, value).ToString();
		}

		// login state token no longer valid: log in again
		public bool IsAuthCrashError(int errorCode)
		{
			return errorCode == (int)NPErrorCode.NPInvalidToken;
		}

		#region Auth

		public void SetOptions(NPOptions options)
		{
			// The options' own ToString() JSON is the whole argument, and the reply is ignored.
			Call("SetOptions", options.ToString());
		}

		public void EnterToy(Action<NXPToyResult> callback)
		{
			// With no arguments, the native side receives null as args.
			Request(NPRequestTypeTag.EnterToy, null, callback);
		}

		public void Login(Action<NXPToyLoginResult> callback)
		{
			Request(NPRequestTypeTag.Login, null, callback);
		}

		public void Login(NPLoginType loginType, Action<NXPToyLoginResult> callback)
		{
			// Sends the enum's number, so NPLoginGoogle gives {"loginType":3}.
			Request(NPRequestTypeTag.Login, Args("loginType", loginType), callback);
		}

		public void ShowAccountMenu(Action<NXPToyLoginResult> callback)
		{
			Request(NPRequestTypeTag.ShowAccountMenu, null, callback);
		}

		public void Logout(Action<NXPToyResult> callback)
		{
			Request(NPRequestTypeTag.Logout, null, callback);
		}

		public void GetUserInfo(Action<NXPToyUserInfoResult> callback)
		{
			Request(NPRequestTypeTag.GetUserInfo, null, callback);
		}

		public void RecoverUser(Action<NXPResult> callback)
		{
			Request(NPRequestTypeTag.RecoverUser, null, callback);
		}

		public void UnregisterService(Action<NXPToyResult> callback)
		{
			Request(NPRequestTypeTag.UnregisterService, null, callback);
		}

		public NPLoginType GetLoginType()
		{
			// The integer is cast without a range check, so an unlisted number comes back as that
			// number.
			return (NPLoginType)Call("GetLoginType").AsInt;
		}

		public NPCountry GetCountry()
		{
			return (NPCountry)Call("GetCountry").AsInt;
		}

		public String GetCountryLetterCode()
		{
			return Call("GetCountryLetterCode").Value;
		}

		public NPLocale GetLocale()
		{
			return (NPLocale)Call("GetLocale").AsInt;
		}

		public void SetLocale(NPLocale locale)
		{
			Call("SetLocale", Args("locale", locale));
		}

		#endregion Auth

		#region Social

		public void GetSnsConnectionStatus(Action<NXPToyAuthConnectionStatusListResult> callback)
		{
			Request(NPRequestTypeTag.GetSnsConnectionStatus, null, callback);
		}

		public void SnsConnect(NPSnsType snsType, Action<NXPToyResult> callback)
		{
			// NPSnsType starts at 1, so Facebook sends {"snsType":1}.
			Request(NPRequestTypeTag.SnsConnect, Args("snsType", snsType), callback);
		}

		public void SnsDisconnect(NPSnsType snsType, Action<NXPToyResult> callback)
		{
			Request(NPRequestTypeTag.SnsDisconnect, Args("snsType", snsType), callback);
		}

		public void GetSnsUserInfo(NPSnsType snsType, Action<NXPToyUserInfoResult> callback)
		{
			Request(NPRequestTypeTag.GetSnsUserInfo, Args("snsType", snsType), callback);
		}

		// hasNext: 0 for the first page, then the hasNext of the last answer
		public void GetFriends(NPSnsType snsType, int hasNext, String filter, Action<NXPToyFriendsResult> callback)
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			// For example, a first page of Facebook friends filtered by "friends" sends
			// {"snsType":1,"hasNext":0,"filter":"friends"}. A null filter is written as null.
			b.append("snsType", snsType)
				.append("hasNext", hasNext)
				.append("filter", filter);
			Request(NPRequestTypeTag.GetFriends, b.ToString(), callback);
		}

		#endregion Social

		#region Store

		public void BillingRequestProducts(List<String> productIds, Action<NXPToyRequestProductsResult> callback)
		{
			// The list becomes a JSON array, for example {"productIds":["a","b"]}, and a null list
			// sends null.
			Request(NPRequestTypeTag.BillingRequestProducts, Args("productIds", productIds), callback);
		}

		public void BillingPayment(NXPPaymentInfo info, Action<NXPToyBillingResult> callback)
		{
			// The payment info's own JSON is the whole argument, so it must not be null.
			Request(NPRequestTypeTag.BillingPayment, info.ToString(), callback);
		}

		public void BillingRestore(Action<NXPToyBillingResult> callback)
		{
			Request(NPRequestTypeTag.BillingRestore, null, callback);
		}

		#endregion Store

		#region Promotion

		// platform: 0 Android, 1 other
		public void ShowPlate(int platform, NPCSInfo csInfo)
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			// csInfo is embedded as a nested object: it matches none of the builder's other cases,
			// so its ToString() JSON is used.
			b.append("platform", platform)
				.append("csInfo", csInfo);
			Call("ShowPlate", b.ToString());
		}

		public void ShowHelpCenter(NPCSInfo csInfo)
		{
			// Unlike ShowPlate, the CS info is the whole argument object, not nested under a key.
			Call("ShowHelpCenter", csInfo.ToString());
		}

		// the answer tells how the banner ended: failed, clicked (result.landInfo) or dismissed
		public void ShowBanner(int groupCode, Action<String> onClick, Action<NXPToyResult> onFail, Action onDismiss)
		{
			// The type argument is given explicitly because T cannot be inferred from a lambda
			// parameter.
			Request<NXPToyResult>(NPRequestTypeTag.ShowBanner, Args("groupCode", groupCode), r =>
			{
				JSONNode landInfo = r.resultJson["result"]["landInfo"];
				// A non-zero error code takes precedence even if landInfo is present. Otherwise a
				// landInfo node counts as a click and its string goes to onClick.
				if (r.errorCode != 0)
					onFail(r);
				else if (landInfo != null)
					onClick(landInfo.Value);
				else
					onDismiss();
			});
		}

		public bool IsAvailableOfferwall()
		{
			return Call("IsAvailableOfferwall").AsBool;
		}

		public void ShowOfferwall(Action<NXPToyCloseResult> callback)
		{
			Request(NPRequestTypeTag.ShowOfferwall, null, callback);
		}

		public void SendFunnel(String name)
		{
			Call("SendFunnel", Args("name", name));
		}

		#endregion Promotion

		#region Push

		// a notification comes as the result of an answer to PushInit
		public void PushInit(Action<JSONNode> onNotification, String senderId)
		{
			// Only an answer with error code 0 and a result reaches onNotification; a failed
			// answer produces no callback.
			Request<NXPToyMapResult>(NPRequestTypeTag.PushInit, Args("senderId", senderId), r =>
			{
				if (r.errorCode == 0 && r.result != null)
					onNotification(r.result);
			});
		}

		public void GetPushPolicy(Action<NXPToyGetPushPolicyResult> callback)
		{
			Request(NPRequestTypeTag.GetPushPolicy, null, callback);
		}

		public void DispatchLocalPush(NPNotificationData data)
		{
			// A single notification is wrapped in a one-element list and sent the same way as a
			// list.
			DispatchLocalPush(new List<NPNotificationData> { data });
		}

		public void DispatchLocalPush(List<NPNotificationData> dataList)
		{
			// Each entry is embedded through its ToString() JSON, giving
			// {"notifications":[{...},...]}.
			Call("DispatchLocalPush", Args("notifications", dataList));
		}

		public void cancelLocalPush(int notificationID)
		{
			cancelLocalPush(new int[] { notificationID });
		}

		public void cancelLocalPush(int[] notificationIDs)
		{
			// The int array becomes a JSON array, for example {"notificationIDs":[7]}.
			Call("CancelLocalPush", Args("notificationIDs", notificationIDs));
		}

		public void cancelAllLocalPush()
		{
			Call("CancelAllLocalPush");
		}

		public void ResetBadgeCount(int count)
		{
			Call("ResetBadgeCount", Args("count", count));
		}

		#endregion Push
	}
}
