/*
 * Shows interstitial and rewarded video ads and grants their rewards. It registers AdUnit objects
 * keyed by AdKind and preloads both ad types, retrying a failed load up to five times per
 * preparation. It runs one ad at a time as a Chore: Show picks ShowChore for the interstitial kind
 * and WatchChore for every other kind. WatchChore checks login, waits for a load if needed and
 * plays the video; on a reward it hands off to EndChore, which applies and displays the reward and
 * may loop back for another ad. A run ends in ProcessAdWatchFinished, which re-preloads that ad
 * type and dispatches WatchFinished.
 */
using System.Collections;
using System.Diagnostics;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace MT
{
	public class AdModule : Module
	{
		[SceneObject("UIRoot/DialogCanvas")]
		private Canvas dialogCanvas;

		[Injection]
		private RewardBasedVideoAd rewardBasedVideo;

		[Injection]
		private InterstitialAd interstitial;

		[Injection]
		private SyncReportModule syncModule;

		[Injection]
		private SpecialOfferModule specialOfferModule;

		[Injection]
		private ToyModule toyModule;

		[Injection]
		private ServerModule serverModule;
		
		[Injection]
		private TimeModule timeModule;

		[Managed]
		private Chore adChore;

		/// <summary>
		/// Limit applied separately to each ad type; each counter below is reset to zero by
		/// PrepareInterstitial or PrepareRewardBasedVideo, so the limit counts retries since the
		/// last preparation rather than over the app's lifetime.
		/// </summary>
		private const int MAX_RETRY_COUNT = 5;
		private int interstitialLoadRetryCount;
		private int rewardBasedVideoLoadRetryCount;

		/// <summary>
		/// One AdUnit per AdKind, filled in OnRegistered; kinds with no entry make IsAvailable,
		/// IsLoaded, Load and Show return false.
		/// </summary>
		private EnumDictionary<AdKind, AdUnit> ads = new EnumDictionary<AdKind, AdUnit>();
		/// <summary>
		/// A single instance reused for every dispatch; ProcessAdWatchFinished overwrites its
		/// fields before each send.
		/// </summary>
		private WatchFinished watchFinishedMsg = new WatchFinished();
		private AnalyticsController.Event eventCall = new AnalyticsController.Event();
		
		/// <summary>
		/// Used only by WatchChore, which resets it at the start of each run and stops it before
		/// each analytics event it sends.
		/// </summary>
		private Stopwatch showStopwatch = new Stopwatch();

		public bool IsWatching => adChore != null && adChore.IsExecuting;

		public override void OnRegistered()
		{
			// The units must be in the dictionary before the preload requests, because the load
			// handlers and later Show calls look them up by kind.
			interstitialLoadRetryCount = 0;
			rewardBasedVideoLoadRetryCount = 0;
			AddAdUnit(new MailBoxAdUnit());
			AddAdUnit(new TodoListAdUnit());
			AddAdUnit(new BonusHeartAdUnit());
			AddAdUnit(new BonusMoveAdUnit());
			AddAdUnit(new InterstitialAdUnit());
			AddAdUnit(new DoubleBonusRewardAdUnit());
			AddAdUnit(new BonusBatteryPackAdUnit());

			PrepareInterstitial();
			PrepareRewardBasedVideo();
		}

		public override void OnUnregistering()
		{
			// Clears the local map and also the AdUnit entities, so a later OnRegistered starts
			// from fresh units.
			ads.Clear();
			EntitySystem.Cleanup<AdUnit>();
		}

		[DevCommand("MT Progress", "광고 시청 시간 초기화")]
		private void ResetWatchTime()
		{
			new AdUnit.DevResetWatchTimeCall().Dispatch();
		}

		[DevCommand("MT", "보상형 광고 테스트")]
		private IEnumerator TestRewardBasedVideoAd()
		{
			new DebugMenuCanvasController.CloseCall().Dispatch();

			// Requests a fixed unit id rather than the tier-based id, so this test runs
			// independently of GetTier.
			rewardBasedVideo.RequestVideo("ca-app-pub-3940256099942544/5224354917");

			// Only waits when the request left a load in progress; if the video was already
			// loaded, it goes straight to ShowVideo.
			if (rewardBasedVideo.IsLoadingRewardBasedVideo)
			{
				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
				var wait = WaitFor.Message<RewardBasedVideoAd.LoadFinished>();
				yield return wait;
				InputBlockModule.Allow();
				if (!wait.Message.Success)
				{
					NotificationModule.ShowMessage("리워드 광고 로드 실패: " + wait.Message.Message, 4.0f);
					yield break;
				}
			}
				
			if (rewardBasedVideo.ShowVideo())
			{
				// The reward flag comes from VideoFinished, but the message is shown only after
				// VideoClosed has also arrived.
				var waitReward = WaitFor.Message<RewardBasedVideoAd.VideoFinished>();
				yield return waitReward;
				yield return WaitFor.Message<RewardBasedVideoAd.VideoClosed>();
				NotificationModule.ShowMessage(waitReward.Message.Rewarded ? "광고 시청 완료" : "광고 취소됨");
			}
			else
			{
				NotificationModule.ShowMessage("광고 재생 실패");
			}
		}
		
		[DevCommand("MT", "전면 광고 테스트")]
		private IEnumerator TestIntersitialAd()
		{
			new DebugMenuCanvasController.CloseCall().Dispatch();

			interstitial.Request("ca-app-pub-3940256099942544/1033173712");

			if (interstitial.IsLoadinginterstitial)
			{
				InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
				var wait = WaitFor.Message<InterstitialAd.LoadFinished>();
				yield return wait;
				InputBlockModule.Allow();
				if (!wait.Message.Success)
				{
					NotificationModule.ShowMessage("전면 광고 로드 실패: " + wait.Message.Message, 4.0f);
					yield break;
				}
			}
				
			if (interstitial.Show())
			{
				yield return WaitFor.Message<InterstitialAd.InterstitialClosed>();
				NotificationModule.ShowMessage("광고 표시 완료");
			}
			else
			{
				NotificationModule.ShowMessage("광고 표시 실패");
			}
		}

		[DevCommand("MT", "배터리팩 광고 집계 테스트")]
		private IEnumerator TestAdTracking()
		{
			InputDialog dialog = InputDialog.Show("Battery MeldeDor Test", "티어 입력", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();

			// Cancelling the dialog or leaving the input empty ends the test without sending any
			// event.
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
			{
				yield break;
			}

			int tier = StringConv.ToInt(dialog.Input);

			// Tiers 1 to 3 each send an IMP event and a USER event; any other number ends the test
			// before the shared AD_BATTERY event and the confirmation dialog.
			if (tier == 1)
			{
				MeldeDorModule.TrackingEvent("AD_BATTERY_T1_IMP", false);
				MeldeDorModule.TrackingEvent("AD_BATTERY_T1_USER", true);
			}
			else if (tier == 2)
			{
				MeldeDorModule.TrackingEvent("AD_BATTERY_T2_IMP", false);
				MeldeDorModule.TrackingEvent("AD_BATTERY_T2_USER", true);
			}
			else if (tier == 3)
			{
				MeldeDorModule.TrackingEvent("AD_BATTERY_T3_IMP", false);
				MeldeDorModule.TrackingEvent("AD_BATTERY_T3_USER", true);
			}
			else
			{
				yield break;
			}

			MeldeDorModule.TrackingEvent("AD_BATTERY", true);

			BasicDialog confirmDialog = BasicDialog.Show($"티어 {tier} 집계가 정상적으로 처리 되었습니다.", "확인", DialogOptions.AutoClose);
			yield return confirmDialog.WaitForClose();
		}

		[Handler]
		private IEnumerator Handler(AppStateModule.StateChanged msg)
		{
			// The interstitial is offered only on the step from a stage back to town, and only if
			// it is already loaded for the current interstitial unit id.
			bool isStageToTown = msg.PrevState == AppStateModule.State.Stage && msg.State == AppStateModule.State.Town;
			
			if (isStageToTown && IsLoaded(AdKind.Interstitial))
			{
				bool isAvailable = !specialOfferModule.IsAnyOfferReady() && IsAvailable(AdKind.Interstitial);
				
				// 스페셜오퍼 광고가 뜨지 않을 때만
				if (isAvailable && Show(AdKind.Interstitial))
				{
					// Waits for the interstitial run to report WatchFinished before requesting a
					// rewarded video below, so the two loads are not started together.
					yield return WaitFor.Message<WatchFinished>();
				}
			}

			// Runs on every state change, whether or not an interstitial was shown, resetting the
			// rewarded retry count.
			PrepareRewardBasedVideo();
		}
		
		[Handler]
		private void Handler(Execution.Focused msg)
		{
			// Only regaining focus triggers a new rewarded load; losing focus does nothing.
			if (msg.Focus)
			{
				PrepareRewardBasedVideo();
			}
		}

		[Handler]
		private void Handler(InterstitialAd.LoadFinished msg)
		{
			// The retry counter is checked before the increment, so with a limit of 5, the sixth
			// failure in a row after a preparation sends no request.
			if (!msg.Success && interstitialLoadRetryCount < MAX_RETRY_COUNT)
			{
				interstitialLoadRetryCount++;
				var unitId = GetInterstitialAdUnitId();
				Debug.LogFormat("Retry load intersitial... {0} x {1}", unitId, interstitialLoadRetryCount);
				interstitial.Request(unitId);
			}
		}

		[Handler]
		private void Handler(RewardBasedVideoAd.LoadFinished msg)
		{
			// Every load result is reported, including results of automatic retries, before the
			// retry decision below.
			SendEvent("AdLoadResult", msg.Success ? "Success" : "Failed", msg.Elapsed.TotalSeconds, msg.Message);
			Debug.LogFormat("RewardBasedVideo load {0}... {1} (ElapsedTime = {2})", msg.Success ? "success" : "failed", msg.Message, msg.Elapsed.TotalSeconds);
			
			if (!msg.Success && rewardBasedVideoLoadRetryCount < MAX_RETRY_COUNT)
			{
				rewardBasedVideoLoadRetryCount++;
				var unitId = GetRewardBasedVideoUnitId();
				Debug.LogFormat("Retry load rewardBasedVideo... {0} x {1}", unitId, rewardBasedVideoLoadRetryCount);
				rewardBasedVideo.RequestVideo(unitId);
			}
		}

		public bool IsAvailable(AdKind kind)
		{
			// The UseRewardAd config switch gates every kind here, the interstitial included; the
			// unit's own IsAvailable is consulted only when the switch is on.
			if (!GameSystem.IsConfigOn("UseRewardAd"))
			{
				return false;
			}

			AdUnit ad = ads.GetOrDefault(kind);
			if (ad == null)
			{
				return false;
			}

			return ad.IsAvailable();
		}
		
		public bool IsLoaded(AdKind kind)
		{
			AdUnit ad = ads.GetOrDefault(kind);
			if (ad == null)
			{
				return false;
			}

			// A loaded ad counts only if it was loaded for the id the current tier would request.
			// Example: a player moving from stage 39 to 40 goes from tier 1 to tier 2 or 3, so a
			// video loaded under the tier 1 id now reports as not loaded.
			switch (ad.Kind)
			{
				case AdKind.Interstitial: return interstitial.UnitId == GetInterstitialAdUnitId() && interstitial.IsLoaded;
				default: return rewardBasedVideo.UnitId == GetRewardBasedVideoUnitId() && rewardBasedVideo.IsLoaded;
			}
		}

		public bool Load(AdKind kind)
		{
			AdUnit ad = ads.GetOrDefault(kind);
			if (ad == null)
			{
				return false;
			}

			switch (ad.Kind)
			{
				case AdKind.Interstitial: return interstitial.Request(GetInterstitialAdUnitId());
				default: return rewardBasedVideo.RequestVideo(GetRewardBasedVideoUnitId());
			}
		}

		public void PrepareInterstitial()
		{
			interstitialLoadRetryCount = 0;
			interstitial.Request(GetInterstitialAdUnitId());
		}
		
		public void PrepareRewardBasedVideo()
		{
			rewardBasedVideoLoadRetryCount = 0;
			rewardBasedVideo.RequestVideo(GetRewardBasedVideoUnitId());
		}

		/// <summary>
		/// Returns true as soon as the chore is started, not when the ad succeeds; the outcome
		/// arrives later as a WatchFinished message.
		/// </summary>
		public bool Show(AdKind kind)
		{
			if (IsWatching)
			{
				Debug.LogError("이미 다른 광고가 재생중입니다.");
				return false;
			}

			AdUnit ad = ads.GetOrDefault(kind);
			if (ad == null)
			{
				return false;
			}

			switch (ad.Kind)
			{
				case AdKind.Interstitial:
					adChore = Chore.Execute(ShowChore, ad);
					break;

				default:
					adChore = Chore.Execute(WatchChore, ad);
					break;
			}

			return true;
		}

		public int GetRewardedVideoTotalWatchCount()
		{
			int count = 0;
			// Sums only the non-interstitial units, so interstitial views never add to this total.
			foreach (AdUnit ad in ads.Values)
			{
				if (ad.Kind == AdKind.Interstitial)
				{
					continue;
				}
				count += ad.CumulativeWatchCount;
			}
			return count;
		}

		public static bool IsPaidUser()
		{
			var payInfo = SyncResources.InAppPayInfo;
			// Any one of the three coin flags or any bought id marks the player as paid.
			return payInfo.IsCoin1Bought || payInfo.IsCoin2Bought || payInfo.IsCoin3Bought || payInfo.BoughtIds.Count > 0;
		}

		public static int GetTier()
		{
			// Example: stage 25 gives tier 1 regardless of purchases; stage 55 gives tier 2 for a
			// paid user and tier 3 otherwise.
			if (SyncResources.StageNumber < 40)
			{
				// 1티어. 40스테이지 이상 진행 못한 유저
				return 1;
			}
			else
			{
				// 유료냐, 무과금이냐
				return IsPaidUser() ? 2 : 3;
			}
		}

		private IEnumerator ShowChore(AdUnit ad)
		{
			// Input stays blocked while the interstitial is loaded or requested, and every branch
			// below calls Allow before it reports a result or shows the ad.
			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			// In the editor no real ad is shown; DebugOptions.EditorAdSuccess decides the result,
			// which is reported one frame later.
			if (Application.isEditor)
			{
				InputBlockModule.Allow();

				if (DebugOptions.EditorAdSuccess)
				{
					ad.UpdateWatchTime(true);
					NotificationModule.ShowMessage("전면 광고 표시");

					yield return WaitFor.Update();

					ProcessAdWatchFinished(ad, true);
				}
				else
				{
					ad.UpdateWatchTime(false);
					NotificationModule.ShowMessage("전면 광고 요청 실패");
					
					yield return WaitFor.Update();
					
					ProcessAdWatchFinished(ad, false);
				}

				yield break;
			}

			// 로아가 종료될 시점에 전면 광고가 아직 준비가 안돼있을 수 있다. => Request & 대기
			if (interstitial.UnitId != GetInterstitialAdUnitId() || !interstitial.IsLoaded)
			{
				// A request that is refused ends the run at once as a failure, without waiting for
				// any load message.
				if (!interstitial.Request(GetInterstitialAdUnitId()))
				{
					ad.UpdateWatchTime(false);
					InputBlockModule.Allow();

					ProcessAdWatchFinished(ad, false);
					yield break;
				}
				
				var waitAd = WaitFor.Message<InterstitialAd.LoadFinished>();
				// The wait gives up after 5 seconds; a timeout and a failed load both end the run
				// as a failure.
				waitAd.Expire(5.0f);
				yield return waitAd;
				InputBlockModule.Allow();

				if (waitAd.IsExpired || (waitAd.Message != null && !waitAd.Message.Success))
				{
					ad.UpdateWatchTime(false);
					Debug.LogError(waitAd.Message != null ? waitAd.Message.Message : "Interstitial load expired");
					
					ProcessAdWatchFinished(ad, false);
					yield break;
				}
			}

			// The watch time is updated as a success before Show is called, so a failed Show below
			// still leaves the time updated.
			ad.UpdateWatchTime(true);

			InputBlockModule.Allow();

			if (!interstitial.Show())
			{
				ProcessAdWatchFinished(ad, false);
				yield break;
			}
			yield return WaitFor.Message<InterstitialAd.InterstitialClosed>();
			ProcessAdWatchFinished(ad, true);
		}

		private IEnumerator WatchChore(AdUnit ad)
		{
			// Timing starts before the login check, so the elapsed seconds sent with each event
			// include login and loading.
			showStopwatch.Reset();
			showStopwatch.Start();
			
			// 로그인 체크
			var c = ConnectionModule.WaitForLoginReturn(false);
			yield return c;

			if (!c.Value)
			{
				showStopwatch.Stop();
				SendEvent("AdWatchFinished", "LoginFailed", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
				
				ad.UpdateWatchTime(false);
				ProcessAdWatchFinished(ad, false);
				yield break;
			}

			// Blocking starts only after a successful login check, so the login-failure path has
			// no block to release.
			InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);

			if (Application.isEditor)
			{
				InputBlockModule.Allow();

				if (DebugOptions.EditorAdSuccess)
				{
					ad.UpdateWatchTime(true);
					yield return WaitFor.Update();
					// The editor success path skips loading and playback and continues into
					// EndChore, which grants the reward and reports the result.
					yield return Exit.AndContinue(EndChore(ad));
				}
				else
				{
					ad.UpdateWatchTime(false);
					yield return BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);

					InputBlockModule.Allow();
					ProcessAdWatchFinished(ad, false);
					yield break;
				}
			}

			// 로아가 종료될 시점에 광고가 아직 준비가 안돼있을 수 있다. => Request & 대기
			if (rewardBasedVideo.UnitId != GetRewardBasedVideoUnitId() || !rewardBasedVideo.IsLoaded)
			{
				if (!rewardBasedVideo.RequestVideo(GetRewardBasedVideoUnitId()))
				{
					showStopwatch.Stop();
					SendEvent("AdWatchFinished", "RequestFailed", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
					
					ad.UpdateWatchTime(false);
					yield return BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
					
					InputBlockModule.Allow();

					ProcessAdWatchFinished(ad, false);
					yield break;
				}

				var waitLoad = WaitFor.Message<RewardBasedVideoAd.LoadFinished>();

				// After 5 seconds without a load result, the user is shown a delay notice with a
				// cancel button instead of failing at once.
				waitLoad.Expire(5);

				yield return waitLoad;

				RewardBasedVideoAd.LoadFinished loadFinishedMsg = waitLoad.Message;
				
				if (waitLoad.IsExpired)
				{
					InputBlockModule.Block(I18N.GetText("desc_requestDelayed"), I18N.GetText("btn_cancel"), InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
					// Resolves on whichever comes first, a late load result or the cancel button;
					// the event name below is chosen by which of the two arrived.
					var waitAdOrCancel = WaitFor.Messages<RewardBasedVideoAd.LoadFinished, InputBlockModule.ButtonClicked>();
					
					yield return waitAdOrCancel;
					showStopwatch.Stop();
					
					// A button click leaves loadFinishedMsg null, which the check below treats as
					// a cancel and answers with the canceled-ad dialog.
					loadFinishedMsg = waitAdOrCancel.Message as RewardBasedVideoAd.LoadFinished;
					if (loadFinishedMsg != null)
					{
						SendEvent("AdWatchFinished", "LoadFailed", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
					}
					else
					{
						SendEvent("AdWatchFinished", "LoadCanceled", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
					}
				}

				bool loadSuccess = loadFinishedMsg != null && loadFinishedMsg.Success;
				if (!loadSuccess)
				{
					ad.UpdateWatchTime(false);
					InputBlockModule.Allow();

					if (loadFinishedMsg != null)
					{
						Debug.LogError(loadFinishedMsg.Message);
						// These two provider messages get the no-more-ads dialog; any other load
						// error gets the generic error dialog.
						if (loadFinishedMsg.Message == "No fill" || loadFinishedMsg.Message == "Failed to receive ad with error: Request Error: No ad to show.")
						{
							yield return BasicDialog.Wait(I18N.GetText("desc_noMoreAd") + "\n" + I18N.GetText("desc_waitForAd") , I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
						}
						else
						{
							yield return BasicDialog.Wait(I18N.GetText("desc_errorAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
						}
					}
					else
					{
						yield return BasicDialog.Wait(I18N.GetText("desc_canceledAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
					}

					ProcessAdWatchFinished(ad, false);
					yield break;
				}
			}

			ad.UpdateWatchTime(true);

			if (!rewardBasedVideo.ShowVideo())
			{
				InputBlockModule.Allow();
				showStopwatch.Stop();
				ProcessAdWatchFinished(ad, false);
				yield break;
			}

			// Both messages are awaited in order, and the reward decision is made only after the
			// video is closed.
			var waitReward = WaitFor.Message<RewardBasedVideoAd.VideoFinished>();
			yield return waitReward;
			yield return WaitFor.Message<RewardBasedVideoAd.VideoClosed>();

			InputBlockModule.Allow();
			showStopwatch.Stop();
			
			// A skipped video still calls WatchFinish(false) before the failure is reported.
			if (!waitReward.Message.Rewarded)
			{
				SendEvent("AdWatchFinished", "Canceled", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
				ad.WatchFinish(false);
				yield return BasicDialog.Wait(I18N.GetText("desc_canceledAd"), I18N.GetText("btn_ok"), DialogOptions.AutoCloseChildDialog);
				ProcessAdWatchFinished(ad, false);
				yield break;
			}
			
			SendEvent("AdWatchFinished", "Completed", showStopwatch.Elapsed.TotalSeconds, ad.Kind.ToString());
			
			// The successful path does not call ProcessAdWatchFinished here; EndChore reports the
			// result or loops back into another watch.
			yield return Exit.AndContinue(EndChore(ad));
		}

		private IEnumerator EndChore(AdUnit ad)
		{
			// These tracking events are sent for every completed rewarded view, whether or not the
			// unit carries a reward.
			ad.WatchFinish(true);
			MeldeDorModule.TrackingEvent("AD_DAILY USERS", true);
			MeldeDorModule.TrackingEvent("AD_DAILY COMPLETION", false);
			MeldeDorModule.TrackingEvent("AD_USERS_UNIQ", false);

			if (ad.Reward == null)
			{
				syncModule.ReportAdWatching(ad.Kind);
				ProcessAdWatchFinished(ad, true);
				yield break;
			}
			
			// Turns track mode off, passing the pre-reward count, before ProcessReward changes it;
			// the mode is turned back on after the fly animation.
			SetTrackMode(ad, false);

			ProcessReward(ad);
			
			var dialog = PrefabDialog.Show("UI/AdRewardDialog", DialogOptions.ChildDialog);
			// The extra-ad button is offered only if the same unit is still available after this
			// view was recorded.
			UpdateDialogContents(dialog, ad.Reward, ad.IsAvailable());

			// 파티클 FlyItem 붙이기...
			// 생성한다고 해서 딱히 광고 보상 처리에 영향가는 로직은 들어가지 않는다.
			
			yield return dialog.WaitForOpening();
			
			// Raises the player status layer above the dialog while it is open; it is lowered
			// again after the dialog has closed.
			new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = true }.Dispatch();
			
			yield return dialog.WaitForInput();

			dialog.Hide();

			Chore c = null;
			RectTransform flyTarget = null;
			// Coin rewards and any unlisted reward kind use the coin group as the animation
			// source.
			switch (ad.Reward.Kind)
			{
				case AdRewardKind.Heart:
					flyTarget = dialog.Tr.FindChildByPath<RectTransform>("Content/RewardHeart/HeartIcon");
					break;

				case AdRewardKind.BatteryPack:
					flyTarget = dialog.Tr.FindChildByPath<RectTransform>("Content/RewardBatteryPack/BatteryPackIcon");
					break;

				case AdRewardKind.Coin:
				default:
					flyTarget = dialog.Tr.FindChildByPath<RectTransform>("Content/RewardCoin/CoinGroup");
					break;
			}
			// If the path lookup finds nothing, no animation runs, and the wait for it below is
			// skipped.
			if (flyTarget != null)
			{
				c = Chore.Execute(TownUtility.ItemFlyChore(
					new TownUtility.ItemFlyData
					{
						Type = TownUtility.GetItemFlyTypeFromName(flyTarget.name),
						Tr = flyTarget,
						CanvasTr = dialogCanvas.transform,
					},
					0.0f));
			}

			// The choice is read before Close so it reflects the button that dismissed the dialog.
			var isAdditional = dialog.IsConfirmed && dialog.ConfirmType == DialogConfirmType.Other;

			dialog.Close();
			
			yield return dialog.WaitForClose();

			new PlayerStatus.ChangerOrderLayer { IsLayerOverDialog = false }.Dispatch();

			// Input is blocked with no visible style only while the fly animation is still running
			// after the dialog has closed.
			if (c != null && c.IsExecuting)
			{
				InputBlockModule.Block(null, InputBlockModule.Style.None);
				yield return WaitFor.Chore(c);
				InputBlockModule.Allow();
			}

			SetTrackMode(ad, true);

			// Choosing the extra-ad button starts another WatchChore for the same unit in place of
			// reporting the result.
			if (isAdditional)
			{
				yield return Exit.AndContinue(WatchChore(ad));
			}
			else
			{
				SetTrackMode(ad, true);
				ProcessAdWatchFinished(ad, true);
			}
		}

		private void AddAdUnit(AdUnit ad)
		{
			ad.Setup();
			// Keys each unit by its own Kind, after Setup has run.
			ads.Add(ad.Kind, ad);
		}

		private void SetTrackMode(AdUnit ad, bool isTrackMode)
		{
			var coinStatus = EntitySystem.Get<CoinStatus>();
			var heartStatus = EntitySystem.Get<HeartStatus>();
			var batteryStatus = EntitySystem.Get<BatteryPackStatus>();

			// Reads ad.Reward without a null check; EndChore calls this only after returning early
			// for units without a reward.
			var rewardKind = ad.Reward.Kind;
			if (rewardKind == AdRewardKind.Coin && coinStatus != null)
			{
				// When turning track mode off, the current count is passed; when turning it back
				// on, zero or the default state is passed.
				coinStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.Coin);
			}
			
			if (rewardKind == AdRewardKind.Heart && heartStatus != null)
			{
				heartStatus.SetTrackMode(isTrackMode, isTrackMode ? default(Heart.State) : Heart.CurrentState);
			}
			
			if (rewardKind == AdRewardKind.BatteryPack && batteryStatus != null)
			{
				batteryStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : BatteryPack.CurrentCount);
			}
		}

		private void UpdateDialogContents(Dialog dialog, AdReward reward, bool visibleOtherButton)
		{
			var tr = dialog.Tr;
			bool heart = reward.Kind == AdRewardKind.Heart;
			bool coin = reward.Kind == AdRewardKind.Coin;
			bool batteryPack = reward.Kind == AdRewardKind.BatteryPack;

			// The close button and the extra-ad button are shown or hidden together, both
			// following ad availability.
			tr.FindChildByPath<RectTransform>("CloseButton").SetActive(visibleOtherButton);

			tr.FindChildByPath<RectTransform>("Content/RewardHeart").SetActive(heart);
			tr.FindChildByPath<RectTransform>("Content/RewardCoin").SetActive(coin);
			tr.FindChildByPath<RectTransform>("Content/RewardBatteryPack").SetActive(batteryPack);

			tr.FindChildByPath<RectTransform>("OtherButton").SetActive(visibleOtherButton);

			if (visibleOtherButton)
			{
				tr.FindChildByPath<RectTransform>("OtherButton/HeartIcon").SetActive(heart);
				tr.FindChildByPath<RectTransform>("OtherButton/CoinIcon").SetActive(coin);
				tr.FindChildByPath<RectTransform>("OtherButton/BatteryPackIcon").SetActive(batteryPack);
			}

			if (heart)
			{
				tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08"); // 더 이상 광고가 없어요
				tr.FindChildByPath<Text>("Content/RewardHeart/HeartNum/Text").SetText("x" + reward.Amount); // 하트 갯수
			}

			if (coin)
			{
				tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08"); // 더 이상 광고가 없어요
				tr.FindChildByPath<Text>("Content/RewardCoin/CoinNum/Text").SetText(reward.Amount.ToString()); // 코인 갯수
			}

			if (batteryPack)
			{
				tr.FindChildByPath<Text>("OkButton/Text").SetLocalizedText("desc_advertise_08"); // 더 이상 광고가 없어요
				tr.FindChildByPath<Text>("Content/RewardBatteryPack/BatteryPackNum/Text").SetText("x" + reward.Amount); // 배터리 팩 갯수
			}
		}

		private void ProcessReward(AdUnit adUnit)
		{
			// The server report is sent for every reward kind; hearts and battery packs are also
			// charged locally, while coins get no local change here.
			syncModule.ReportAdWatching(adUnit.Kind);


			if (adUnit.Reward.Kind == AdRewardKind.Heart)
			{
				// 하트를 1개 추가하면 Charge() 함수에 의해 자동으로 다음 하트 충전 시간이 0이 된다. Skip을 사용하면 다음 하트 충전 시간을 계속 -43200초(12시간)만큼 충전한다.
				Heart.Charge(1, -Heart.GetChargeElapsedTime(), false, false); 
			}
			else if (adUnit.Reward.Kind == AdRewardKind.BatteryPack)
			{
				 BatteryPack.Charge(1, -BatteryPack.GetChargeElapsedTime(), false, false);
			}
		}

		private void ProcessAdWatchFinished(AdUnit adUnit, bool result)
		{
			// Only successful runs count toward the WatchAdvertisement record, but every run
			// re-preloads its ad type.
			if (result)
			{
				UserRecord.Increase(UserRecordType.WatchAdvertisement, 1);
			}

			switch (adUnit.Kind)
			{
				case AdKind.Interstitial:
					// Preparing again resets the retry count, so the next load has its full set of
					// retries.
					PrepareInterstitial();
					break;

				default:
					PrepareRewardBasedVideo();
					break;
			}
			
			watchFinishedMsg.AdKind = adUnit.Kind;
			watchFinishedMsg.Success = result;
			watchFinishedMsg.Dispatch();
		}

		private string GetRewardBasedVideoUnitId()
		{
			// GetTier returns only 1, 2 or 3; the default case maps any other value to the tier 1
			// id.
			switch (GetTier())
			{
				case 1:
				default:
					return "REWARDED_AD_UNIT_ID_TIER1";
				case 2:
					return "REWARDED_AD_UNIT_ID_TIER2";
				case 3:
					return "REWARDED_AD_UNIT_ID_TIER3";
			}
		}

		private string GetInterstitialAdUnitId()
		{
			return "INTERSTITIAL_AD_UNIT_ID";
		}

		/// <summary>
		/// Sent once per run by ProcessAdWatchFinished; the StateChanged handler waits on it after
		/// showing the interstitial.
		/// </summary>
		public class WatchFinished : MessageBase
		{
			public AdKind AdKind;
			public bool Success;
		}
		
		private void SendEvent(string name, string result, double elapsedTime, string desc)
		{
			// The event object is reused; AddOrUpdate overwrites the same keys on each call, so no
			// values from an earlier event are left behind.
			eventCall.Name = name;
			eventCall.Params.AddOrUpdate("Npsn", toyModule.Npsn);
			eventCall.Params.AddOrUpdate("Country ", toyModule.Country.ToString());
			eventCall.Params.AddOrUpdate("Result", result);
			eventCall.Params.AddOrUpdate("ElapsedTime", elapsedTime);
			// The unit id is always read from the rewarded video object, whatever ad kind the
			// event describes.
			eventCall.Params.AddOrUpdate("UnitId", rewardBasedVideo.UnitId);
			eventCall.Params.AddOrUpdate("Desc", desc);
			eventCall.Params.AddOrUpdate("InternetReachability", Application.internetReachability.ToString());
			eventCall.Params.AddOrUpdate("ServerState", serverModule.CurrentState.ToString());
			// Puts the device clock and the time module's clock side by side, both in the "u"
			// universal sortable format, so the two can be compared.
			eventCall.Params.AddOrUpdate("TimeUtc", $"{System.DateTime.UtcNow.ToString("u")} ({timeModule.UniversalTime.ToString("u")})");
			eventCall.Params.AddOrUpdate("Device", SystemInfo.deviceModel + $" ({SystemInfo.operatingSystem})");
			eventCall.Dispatch();
		}
	}
}
