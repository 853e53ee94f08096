/*
 * Drives the in-game settings dialog: button clicks and messages routed by the Handler attributes
 * open and close it, toggle sound, haptic and notification settings, and start account linking,
 * logout, withdrawal and language changes. Three flags gate the flow: isMenuOpened tracks
 * visibility, isTweening is raised during the open and close animations, and isTutorial follows
 * town tutorial messages. Every click and dialog handler returns early while IsEnabled is false.
 * After a setting change, UpdateButtons re-reads state from the sound, haptic, push and account
 * modules and shows the matching button of each pair.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Melvezo;



namespace MT
{
    public class GameSettingDialog : Module
	{
		/// <summary>
		/// False while an open or close animation runs, or while a town tutorial with a kind other
		/// than None is in progress.
		/// </summary>
		public bool IsEnabled { get { return !isTweening && !isTutorial; } }

		/// <summary>
		/// The dialog starts hidden. Version and ID text are set only here, so they reflect server
		/// state at registration.
		/// </summary>
		public override void OnRegistered()
		{
            CloseMenuImmidiate();
			UpdateVersionString();
			UpdateIdString();
			UpdateButtons();
		}

		public override void OnUnregistering()
		{
            // There is nothing to tear down when the menu is closed. Otherwise the dialog is
            // hidden without animation and the canvas is also deactivated, which
            // CloseMenuImmidiate alone does not do.
            if (!isMenuOpened)
                return;
            CloseMenuImmidiate();
            canvasTr.SetActive(false);
        }

		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(DialogShowCall call)
		{
            if (IsEnabled == false)
                yield break;
            // OpenMenu does nothing when the menu is already open.
            yield return OpenMenu();
		}

		[Handler("CustomDialogCanvas/FacebookAccountButton", ChoreScheme.Single)]
		private IEnumerator Handler_FacebookAccountButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				yield break;
			// Account linking needs the native player, so in the editor only a notice dialog
			// appears.
			if (UnityPlatform.IsPlayer == false)
			{
                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"),Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                yield break;
			}
			// A false return means no link attempt started, so the button is left as it is.
			if (toyModule.ConnectToSns(WELVIVIK.NPSnsType.NPSnsFacebook) == false)
				yield break;
			// The button is disabled while waiting so a second tap cannot start another attempt.
			// It is re-enabled on failure; on success UpdateButtons hides it.
			facebookAccountButton.interactable = false;
            // Suspends until the next ToyModule.AccountLinkResult message arrives.
            var _ = WaitFor.Message<ToyModule.AccountLinkResult>();
            yield return _;
			if (_.Message.Result == false)
			{
                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("dialog_facebookConnectFailed"), Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                facebookAccountButton.interactable = true;
                yield break;
			}
            // After a successful link, a mail check is dispatched with Count 5 and Interval 3.0.
            new MailModule.CheckMail { Count = 5, Interval = 3.0f }.Dispatch();
            yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("dialog_facebookConnected"), Model.I18N.GetText("btn_ok"),DialogOptions.AutoClose);
			// The account now reports as connected, so the account label replaces the link button.
			UpdateButtons();
		}

		[Handler("CustomDialogCanvas/LogOutButton", ChoreScheme.Single)]
		private IEnumerator Handler_LogOutButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				yield break;

			if (UnityPlatform.IsPlayer)
			{
                // Logout is offered only to a logged-in, non-guest account; for any other account,
                // a tap on device does nothing.
                if (toyModule.IsLogined && toyModule.CurrentLoginType != WELVIVIK.NPLoginType.NPLoginGuest)
                {
                    var dialog = BasicDialog.Show(string.Empty, Model.I18N.GetText("desc_askLogout"),
                        Model.I18N.GetText("btn_ok"), Model.I18N.GetText("btn_cancel"),
                        DialogOptions.AutoClose);
                    yield return DialogEx.WaitForClose(dialog);
                    if (dialog.IsCanceled)
                        yield break;
                    yield return logoutModule.Logout(false);
                }
			}
			else
			{
                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"),
                    Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            }
		}

		[Handler("CustomDialogCanvas/LanguageButton")]
		private IEnumerator Handler_LanguageButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				yield break;
			var dialog = LanguageDialog.Show(DialogOptions.AutoClose);
			yield return DialogEx.WaitForClose(dialog);
			// A change is applied only when the dialog is confirmed. The chosen code is read back
			// from BasicStorage, not from the dialog.
			if (dialog.IsConfirmed == true)
			{
                var langCode = Model.BasicStorage.GetLangCode();
                // The new language goes to I18N and, as a locale, to toyModule; then local pushes
                // are reset and the buttons refreshed.
                Model.I18N.ChangeLanguage(langCode);
				toyModule.SetLocale(Model.I18N.GetNPLocale(langCode));
                new LocalPushModule.ResetAll().Dispatch();
                UpdateButtons();
			}
		}

		[Handler("CustomDialogCanvas/CouponButton")]
		private IEnumerator Handler_CouponButton(InputAssistant.Clicked msg)
		{
            if (IsEnabled == false)
				yield break;
            var dialog = InputDialog.Show(Model.I18N.GetText("dialog_enterCoupon"),
                Model.I18N.GetText("dialog_develop"),
                Model.I18N.GetText("btn_ok"), Model.I18N.GetText("btn_cancel"), DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
                yield break;
		}

		[Handler("CustomDialogCanvas/ToyButton")]
		private IEnumerator Handler_ToyButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				yield break;
			if (UnityPlatform.IsPlayer == false)
			{
                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"),
                    Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                yield break;
			}
            toyModule.ShowPlate();
		}

		[Handler("CustomDialogCanvas/CreditButton")]
		private void Handler_CreditButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            new BGMPlayerCanvasController.ShowCall().Dispatch();
        }
       
        [Handler("CustomDialogCanvas/FacebookLinkButton")]
		private void Handler_FacebookLinkButton(InputAssistant.Clicked msg)
		{
            if (IsEnabled == false)
				return;
            OpenOfficialFacebookUrl();
		}

        [Handler("CustomDialogCanvas/YoutubeButton")]
        private void Handler_YoutubeButton(InputAssistant.Clicked msg)
        {
            if (IsEnabled == false)
                return;
            string url = "http://www.youtube.com/user/ExampleOfficialChannel";
            Application.OpenURL(url);
        }

		[Handler("CustomDialogCanvas/BGMOnButton")]
		private void Handler_BGMOnButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            // Each On/Off pair shows the current state and a tap flips it. The On button is
            // visible while BGM is unmuted, so tapping it mutes (Value true), and UpdateButtons
            // then swaps in the Off button.
            new SoundModule.MuteBGMCall { Value = true }.Dispatch();
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/BGMOffButton")]
		private void Handler_BGMOffButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            new SoundModule.MuteBGMCall { Value = false }.Dispatch();
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/FXOnButton")]
		private void Handler_FXOnButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            // Same convention as BGM: the visible On button mutes sound effects.
            new SoundModule.MuteSoundCall { Value = true }.Dispatch();
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/FXOffButton")]
		private void Handler_FXOffButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            new SoundModule.MuteSoundCall { Value = false }.Dispatch();
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/HapticOnButton")]
		private void Handler_HapticOnButton(InputAssistant.Clicked msg)
		{
            if (IsEnabled == false)
				return;
            // Haptics follow the same pattern: tapping the visible On button sets mute to true.
            HapticModule.HapticMuteStatus = true;
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/HapticOffButton")]
		private void Handler_HapticOffButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				return;
            HapticModule.HapticMuteStatus = false;
            UpdateButtons();
		}

		[Handler("CustomDialogCanvas/NotificationOnButton")]
		private void Handler_NotificationOnButton(InputAssistant.Clicked msg)
		{
            if (IsEnabled == false)
				return;
            // The On button is shown while local push is enabled, so tapping it disables
            // notifications.
            localPushModule.Enabled = false;
            UpdateButtons();
        }

		[Handler("CustomDialogCanvas/NotificationOffButton")]
		private void Handler_NotificationOffButton(InputAssistant.Clicked msg)
		{
            if (IsEnabled == false)
				return;
            localPushModule.Enabled = true;
            UpdateButtons();
        }

        [Handler("CustomDialogCanvas/CloseButton", ChoreScheme.SingleManaged)]
		private IEnumerator Handler_CloseButton(InputAssistant.Clicked msg)
		{
			if (IsEnabled == false)
				yield break;
			yield return CloseMenu();
		}

		[Handler("CustomDialogCanvas/Background", ChoreScheme.SingleManaged)]
		private IEnumerator Handler_Background(InputAssistant.PointerClicked msg)
		{
            // A background tap is ignored unless the dialog object is active, because the
            // background lives on the canvas rather than inside this dialog's prefab.
            if (!gameSettingDialog.GetActiveSelf())
                yield break;

            if (IsEnabled == false)
				yield break;
			yield return CloseMenu();
		}

		[Handler("CustomDialogCanvas/Leave", ChoreScheme.Single)]
		private IEnumerator Handler_LeaveButton(InputAssistant.PointerDown msg)
		{
            if (IsEnabled == false)
				yield break;

			if (UnityPlatform.IsPlayer)
			{
                if (toyModule.IsLogined && toyModule.CurrentLoginType != WELVIVIK.NPLoginType.NPLoginGuest)
                {
                    // Two withdrawal notice texts joined by a newline are shown before confirming.
                    var dialog = BasicDialog.Show(string.Empty, Model.I18N.GetText("desc_withdrawalNotice2")+"\n"+ Model.I18N.GetText("desc_withdrawalNotice3"),
                                    Model.I18N.GetText("btn_ok"),Model.I18N.GetText("btn_cancel"),
                                    DialogOptions.AutoClose);
                    yield return DialogEx.WaitForClose(dialog);
                    if (dialog.IsCanceled)
                        yield break;
                    // Same flow as the LogOut button, except that Logout is called with true.
                    yield return logoutModule.Logout(true);
                }
			}
			else
			{
                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"),
                    Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            }
		}

		[Handler(ChoreScheme.SingleManaged)]
		private IEnumerator Handler(BackKeyModule.CloseCostumDialogCall msg)
		{
            // Back-key close requests are ignored unless this dialog is the active one.
            if (!gameSettingDialog.GetActiveSelf())
                yield break;

            if (IsEnabled == false)
				yield break;
			yield return CloseMenu();
		}

		[Handler]
		private void Handler(TownTutorial.Begin msg)
		{
			// Only a tutorial with a real kind blocks the dialog. The End handler clears the flag
			// regardless of which kind began.
			if (msg.Kind != TownTutorial.Kind.None)
				isTutorial = true;
		}

		[Handler]
		private void Handler(TownTutorial.End msg)
		{
			isTutorial = false;
		}

		public bool IsActive()
		{
			// The prefab object stays active during the zoom-out, until CloseMenu deactivates it.
			return gameSettingDialog.GetActiveSelf();
		}

		public static void OpenOfficialFacebookUrl()
		{
			// On device, a Facebook app deep link is preferred when GetFacebookAppUrl returns one.
			// Otherwise, and always in the editor, the language-matched web page opens.
			if (UnityPlatform.IsPlayer == true)
			{
				string appUrl = GetFacebookAppUrl();
				Application.OpenURL(appUrl.IsNullOrEmpty() == false ? appUrl : GetFacebookWebUrl());
				return;
			}
			Application.OpenURL(GetFacebookWebUrl());
		}

		private void UpdateButtons()
		{
			// When connected, the account label is shown and the link button hidden. When not
			// connected, the button is re-enabled, undoing the linking handler's disable, and the
			// coin tag appears only while the server has no SnsId.
			if (toyModule.IsSnsConnected(WELVIVIK.NPSnsType.NPSnsFacebook))
			{
				facebookAccountTr.SetActive(true);
				facebookAccountButton.SetActive(false);
            }
			else
			{
                facebookAccountButton.interactable = true;
				facebookAccountButton.SetActive(true);
				facebookCoinTagTr.SetActive(serverModule.SnsId.IsNullOrEmpty());
				facebookAccountTr.SetActive(false);
				if (UnityPlatform.IsForIOS)
				{
                    // On iOS the link button uses a different localized label key.
                    facebookAccountButtonText.SetLocalizedText("btn_saveProgress");
				}
			}
            // Same condition the logout and leave handlers check, so these buttons appear only
            // when tapping them can act.
            if (toyModule.IsLogined && toyModule.CurrentLoginType != WELVIVIK.NPLoginType.NPLoginGuest) {
                leaveBtn.SetActive(true);
                logoutButton.SetActive(true);
            } else
            {
                leaveBtn.SetActive(false);
                logoutButton.SetActive(false);
            }
            bgmOnButtonTr.SetActive(!SoundModule.IsBGMMute);
            bgmOffButtonTr.SetActive(SoundModule.IsBGMMute);
            fxOnButtonTr.SetActive(!SoundModule.IsSoundMute);
            fxOffButtonTr.SetActive(SoundModule.IsSoundMute);

			// Without haptic support, the haptic row and both its buttons are hidden and blankTr
			// fills the space. For example, support true with mute false shows hapticTr and the On
			// button only.
			hapticTr.SetActive(HapticModule.HapticSupportStatus);
			hatpicOnButtonTr.SetActive(HapticModule.HapticSupportStatus && !HapticModule.HapticMuteStatus);
			hatpicOffButtonTr.SetActive(HapticModule.HapticSupportStatus && HapticModule.HapticMuteStatus);

            notificationOnButtonTr.SetActive(localPushModule.Enabled);
            notificationOffButtonTr.SetActive(!localPushModule.Enabled);
            blankTr.SetActive(!HapticModule.HapticSupportStatus);
        }

		private IEnumerator OpenMenu()
		{
            if (isMenuOpened == false)
			{
				// isMenuOpened is set before the animation so repeated open requests are no-ops.
				// isTweening makes IsEnabled false until ZoomIn finishes.
				isMenuOpened = true;
                isTweening = true;
                canvasTr.SetActive(true);
                gameSettingDialog.SetActive(true);
                // The buttons are refreshed before animating so the dialog appears with current
                // states.
                UpdateButtons();
                // Hides the town menu. CloseMenu restores it with MenuType.All under the same
                // ToString() tag.
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.None }.Dispatch();
                yield return DialogAnimation.ZoomIn(gameSettingDialog,backgroundCg,true);
                isTweening = false;
			}
		}

		private IEnumerator CloseMenu()
		{
            if (isMenuOpened == true)
			{
                // isMenuOpened stays true until after the zoom-out and town menu restore. A second
                // close during the animation is blocked through isTweening.
                isTweening = true;
                yield return DialogAnimation.ZoomOut(gameSettingDialog, backgroundCg, true);
                new TownMenu.SetVisibleCall { Tag = ToString(), VisibleStatus = MenuType.All }.Dispatch();
                isTweening = false;
				isMenuOpened = false;
                gameSettingDialog.SetActive(false);
                canvasTr.SetActive(false);
            }

		}

		private void CloseMenuImmidiate()
		{
			// Leaves canvasTr and isTweening untouched and does not restore the town menu.
			isMenuOpened = false;
            gameSettingDialog.SetActive(false);
        }

		private void UpdateVersionString()
		{
			string variant = GameSystem.Config["Variant"];
			string version = GameSystem.Config["Version"];
			string serverStatus = serverModule.IsOpened ? "On" : "Off";
			string serverName = serverModule.ServerName;
            // Produces text of the form variant-version / On|Off / server name. For example,
            // variant A and version B with the server open give "A-B / On / " followed by the
            // server name.
            versionText.SetText(variant + "-" + version + " / " + serverStatus + " / " + serverName);
        }

		private void UpdateIdString()
		{
			// Live builds show only the user ID. Other variants append toyModule.Npsn, or "-" when
			// it is empty.
			if (GameSystem.IsConfigCase("Variant", "Live"))
			{
                idText.SetText(String.Format("User ID: {0}", serverModule.UserId));
			}
			else
			{
				string npsn = (toyModule.Npsn.IsNullOrEmpty() ? "-" : toyModule.Npsn);
                idText.SetText(String.Format("User ID: {0} / {1}", serverModule.UserId, npsn));
			}
		}

		private static string GetFacebookAppUrl()
		{
			string appUrl = string.Empty;
			// A deep link is built only on Android when the Facebook app package has a launch
			// intent. Every other case returns an empty string, which OpenOfficialFacebookUrl
			// treats as no app.
			if (Application.platform == RuntimePlatform.Android && IsAndroidPackageInstalled("com.facebook.katana") == 1)
			{
				appUrl = "fb://page/" + GetFacebookAppId();
			}
			return appUrl;
		}

		/// <summary>
		/// 인자로 넘겨준 번들 아이디의 패키지가 설치되었는지 확인합니다.
		/// </summary>
		/// <param name="bundleId">번들 아이디</param>
		/// <returns>설치유무(1:설치됨 / 9:미설치)</returns>
		private static int IsAndroidPackageInstalled(string bundleId)
		{
			int isInstalled = 0;
			// Reaches the PackageManager through UnityPlayer.currentActivity over JNI, and each
			// Java proxy is disposed by its using block.
			using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager"))
					{
						using (AndroidJavaObject obj_Intent = PackageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId))
						{
							// A missing launch intent is taken as not installed.
							if(obj_Intent == null) isInstalled = 9;
							else isInstalled = 1;
						}
					}
				}
			}
			return isInstalled;
		}
		private static string GetFacebookWebUrl()
		{
			// A Korean UI language selects a separate page, and all other languages share one.
			if (Model.I18N.Code == Common.LangCode.KO)
			{
				return "https://www.facebook.com/ExampleGamePageKR";
			}
            return "https://www.facebook.com/ExampleGamePage";
		}

		private static string GetFacebookAppId()
		{
            // Same language split as GetFacebookWebUrl, here for the page ID used in the app deep
            // link.
            if (Model.I18N.Code == Common.LangCode.KO)
            {
                return "YOUR_FACEBOOK_PAGE_ID_KR";
            }
            return "YOUR_FACEBOOK_PAGE_ID";
		}

		/// <summary>
		/// The background CanvasGroup is passed with the dialog to both zoom animations.
		/// </summary>
		[SceneObject("UIRoot/CustomDialogCanvas")]
		private RectTransform canvasTr = null;
		[SceneObject("UIRoot/CustomDialogCanvas/Background")]
		private CanvasGroup backgroundCg = null;
		/// <summary>
		/// These modules supply the state the buttons show and perform the actions the handlers
		/// request.
		/// </summary>
		[Injection]
		private ToyModule toyModule = null;
		[Injection]
		private ServerModule serverModule = null;
        [Injection]
        private LogoutModule logoutModule = null;
        [Injection]
        private LocalPushModule localPushModule = null;

        /// <summary>
        /// The dialog root names the UI/GameSettingDialog prefab and the canvas path. The fields
        /// below name the same prefab with a ChildPath into it.
        /// </summary>
        [Prefab("UI/GameSettingDialog", "UIRoot/CustomDialogCanvas", "GameSettingDialog")]
		private RectTransform gameSettingDialog = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/FacebookAccountButton")]
		private Button facebookAccountButton = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/FacebookAccountButton/Text")]
		private Text facebookAccountButtonText = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/FacebookAccountButton/CoinTag")]
		private RectTransform facebookCoinTagTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/FacebookAccount")]
		private RectTransform facebookAccountTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/LogOutButton")]
		private Button logoutButton = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "MainButtons/Language")]
		private RectTransform languageMenuTr = null;

		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "BGMOnButton")]
		private RectTransform bgmOnButtonTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "BGMOffButton")]
		private RectTransform bgmOffButtonTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "FXOnButton")]
		private RectTransform fxOnButtonTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "FXOffButton")]
        
        private RectTransform fxOffButtonTr = null;
        [Prefab("UI/GameSettingDialog", null, null, ChildPath = "HapticOnButton")]
        private RectTransform hatpicOnButtonTr = null;
        [Prefab("UI/GameSettingDialog", null, null, ChildPath = "HapticOffButton")]
        private RectTransform hatpicOffButtonTr = null;

        [Prefab("UI/GameSettingDialog", null, null, ChildPath = "NotificationOnButton")]
        private RectTransform notificationOnButtonTr = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "NotificationOffButton")]
        private RectTransform notificationOffButtonTr = null;
        [Prefab("UI/GameSettingDialog", null, null, ChildPath = "Haptic")]
        private RectTransform hapticTr = null;
        [Prefab("UI/GameSettingDialog", null, null, ChildPath = "Blank")]
        private RectTransform blankTr = null;

		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "Version")]
		private Text versionText = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "idText")]
		private Text idText = null;
		[Prefab("UI/GameSettingDialog", null, null, ChildPath = "Leave")]
		private Transform leaveBtn = null;
        /// <summary>
        /// isMenuOpened tracks logical visibility, while isTweening and isTutorial feed IsEnabled.
        /// </summary>
        private bool isMenuOpened = false;
        private bool isTweening = false;
        private bool isTutorial = false;

		/// <summary>
		/// Request to open the dialog, ignored by its handler while IsEnabled is false.
		/// </summary>
		public class DialogShowCall : MessageBase { }
	}
}
