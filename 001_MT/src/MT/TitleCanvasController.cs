/*
 * Runs the title screen. It shows the variant and version, and it picks which of the town button,
 * the login button and the connecting text is visible from the login, input-block and server state
 * that the injected modules hold. The click handlers start the town, log in, or link a Facebook
 * account, and the required-update or recommended-update dialogs can stop the first two. Each
 * message handler calls ArrangeButtons and UpdateFacebookButton again, so what is visible follows
 * the module state whenever it changes. Both methods hide the action controls until a login has
 * been tried for the current account, and again while input is blocked.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using WELVIVIK;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TitleCanvasController : Module
    {
        // objects
        [SceneObject("UIRoot/TitleCanvas")]
        RectTransform canvasTr;
        [SceneObject("UIRoot/TitleCanvas/TownButton")]
        Transform townButtonTr;
        [SceneObject("UIRoot/TitleCanvas/LoginButton")]
        Button loginButton;
        [SceneObject("UIRoot/TitleCanvas/DescText")]
        Text descText;
        [SceneObject("UIRoot/TitleCanvas/ConnectingText")]
        RectTransform connectingTextTr;
        [SceneObject("UIRoot/TitleCanvas/FacebookAccountButton")]
        Button facebookAccountButton;
        [SceneObject("UIRoot/TitleCanvas/FacebookAccountButton/Text")]
        Text facebookAccountButtonText;
        [SceneObject("UIRoot/TitleCanvas/FacebookAccountButton/CoinTag")]
        RectTransform facebookCoinTagTr;
        [SceneObject("UIRoot/TitleCanvas/FacebookDescText")]
        RectTransform facebookDescTextTr;

        // injections
        [Injection]
        ServerModule serverModule;
        [Injection]
        ToyModule toyModule;
        [Injection]
        ConnectionModule connectionModule;
        [Injection]
        InputBlockModule inputBlockModule;

        // overrides
        public override void OnRegistered()
        {
            // The canvas is shown on registration and hidden in OnUnregistering, so its visibility
            // follows the module's registration.
            canvasTr.SetActive(true);

            DisplayVersion();
            ArrangeButtons();
            // ArrangeButtons calls UpdateFacebookButton only on its gated path, so this call
            // covers the case where the gate passes.
            UpdateFacebookButton();
        }

        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);
        }

        // handlers
        [Handler("TitleCanvas/TownButton", ChoreScheme.Single)]
        IEnumerator Handler_TownButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            if (connectionModule.IsUpdateRecommended)
            {
                // The recommendation shows at most once per day of the year. For example, if the
                // stored day is 120 and today is 120, the click goes on to start the game. If
                // today is 121, the dialog stores 121 and this click ends, so the next click that
                // day enters the town.
                if (BasicStorage.LastUpdateRecommendedTime.DayOfYear != TimeModule.Now().DayOfYear)
                {
                    yield return ShowUpdateRecommendDialog();
                    yield break;
                }
            }

            // The funnel event is sent only on the path that really enters the town.
            toyModule.SendFunnel("Game_Start");

            // Waiting for the transition first means StartTownCall is dispatched only after the
            // transition effect has finished.
            yield return TransitionManager.TransitionOn();

            new AppStateModule.StartTownCall().Dispatch();
        }

        [Handler("TitleCanvas/LoginButton", ChoreScheme.Single)]
        IEnumerator Handler_LoginButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // A required update blocks login: the click ends after the dialog, whatever the player
            // chose.
            if (connectionModule.IsUpdateRequired)
            {
                yield return ShowUpdateDialog();
                yield break;
            }

            yield return ConnectionModule.WaitForLoginReturn(true);
            // The buttons are rearranged once the login wait returns, so they show the state that
            // results from the login.
            ArrangeButtons();
        }

        [Handler("TitleCanvas/FacebookAccountButton", ChoreScheme.Single)]
        IEnumerator Handler_FacebookAccountButton(InputAssistant.Clicked msg)
        {
            // Outside a player build the Facebook link is never tried; only a fixed notice dialog
            // appears.
            if (Melvezo.UnityPlatform.IsPlayer)
            {
                // If ConnectToSns returns false, nothing changes and the button stays enabled.
                if (toyModule.ConnectToSns(NPSnsType.NPSnsFacebook))
                {
                    // The button is disabled while the link result is pending and re-enabled
                    // below, whether the link succeeded or failed.
                    facebookAccountButton.interactable = false;

                    // The wait is created before yielding so it catches the next
                    // AccountLinkResult. That same message also reaches
                    // Handler(AccountLinkResult), which refreshes the button.
                    var result = WaitFor.Message<ToyModule.AccountLinkResult>();
                    yield return result;

                    if (result.Message.Result)
                    {
                        // The mail check, with Count 5 and Interval 3, is dispatched before the
                        // success dialog is awaited.
                        new MailModule.CheckMail
                        {
                            Count = 5,
                            Interval = 3,
                        }.Dispatch();

                        yield return BasicDialog.Wait(
                            string.Empty,
                            I18N.GetText("dialog_facebookConnected"),
                            I18N.GetText("btn_ok"),
                            DialogOptions.AutoClose);

                        // The label changes only after the player closes the success dialog.
                        TextExForLocalize.SetLocalizedText(facebookAccountButtonText, "btn_optionFacebookLogined");
                    }
                    else
                    {
                        yield return BasicDialog.Wait(
                            string.Empty,
                            I18N.GetText("dialog_facebookConnectFailed"),
                            I18N.GetText("btn_ok"),
                            DialogOptions.AutoClose);
                    }

                    facebookAccountButton.interactable = true;
                }
            }
            else
            {
                yield return BasicDialog.Wait(
                  string.Empty,
                  I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"),
                  I18N.GetText("btn_ok"),
                  DialogOptions.AutoClose);
            }
        }

        // handlers
        [Handler]
        void Handler(ServerModule.Opened msg)
        {
            // A banner is requested each time the server reports it has opened.
            toyModule.ShowBanner(1);
        }

        [Handler]
        void Handler(ToyModule.AccountLinkResult msg)
        {
            // After a link, IsSnsConnected can turn true, and UpdateFacebookButton then hides the
            // button and its description.
            UpdateFacebookButton();
        }

        [Handler]
        IEnumerator Handler(ConnectionModule.Updated msg)
        {
            // The layout is refreshed before any dialog, so the buttons already match the new
            // connection state while a dialog is up.
            ArrangeButtons();
            UpdateFacebookButton();

            // A required update takes precedence over maintenance. For maintenance, the Live
            // variant gets localized text and every other variant gets a fixed message.
            if (msg.IsUpdateRequired)
            {
                yield return ShowUpdateDialog();
            }
            else if (msg.IsMaybeMaintenance)
            {
                if (GameSystem.IsConfigCase("Variant", "Live"))
                {
                    yield return BasicDialog.Wait(
                        string.Empty,
                        I18N.GetText("desc_maintenance"),
                        I18N.GetText("btn_ok"),
                        DialogOptions.AutoClose);
                }
                else
                {
                    yield return BasicDialog.Wait(
                        string.Empty,
                        "클라이언트 버전이 서버보다 높습니다.\n서버 업데이트를 요청해주세요.",
                        I18N.GetText("btn_ok"),
                        DialogOptions.AutoClose);
                }
            }
        }

        [Handler]
        void Handler(InputBlockModule.Allowed msg)
        {
            // Both Allowed and Blocked trigger the same refresh, because both layout methods read
            // IsBlocked themselves.
            ArrangeButtons();
            UpdateFacebookButton();
        }

        [Handler]
        void Handler(InputBlockModule.Blocked msg)
        {
            ArrangeButtons();
            UpdateFacebookButton();
        }

        // privates
        void DisplayVersion()
        {
            var variant = GameSystem.Config["Variant"];
            var version = GameSystem.Config["Version"];

            // The variant and version are joined with a hyphen, so variant A and version B display
            // as "A-B".
            TextExForLocalize.SetText(descText, variant + "-" + version);
        }

        void ArrangeButtons()
        {
            // This gate matches UpdateFacebookButton's. While it holds, only the connecting text
            // shows, and the call below hides the Facebook controls.
            if (!connectionModule.IsLoginTriedCurrentAccount || inputBlockModule.IsBlocked)
            {
                townButtonTr.SetActive(false);
                loginButton.SetActive(false);
                connectingTextTr.SetActive(true);

                UpdateFacebookButton();
                return;
            }

            // Closed shows the login button, Opening shows the connecting text and Opened shows
            // the town button.
            switch (serverModule.CurrentState)
            {
                case ServerModule.State.Closed:
                    {
                        townButtonTr.SetActive(false);
                        loginButton.SetActive(true);
                        connectingTextTr.SetActive(false);
                    }
                    break;

                case ServerModule.State.Opening:
                    {
                        townButtonTr.SetActive(false);
                        loginButton.SetActive(false);
                        connectingTextTr.SetActive(true);
                    }
                    break;

                case ServerModule.State.Opened:
                    {
                        townButtonTr.SetActive(true);
                        loginButton.SetActive(false);
                        connectingTextTr.SetActive(false);
                    }
                    break;
            }
        }

        IEnumerator ShowUpdateDialog()
        {
            // Here "later" simply closes the dialog; the caller ends the click either way.
            var dialog = BasicDialog.Show(
                string.Empty,
                I18N.GetText("desc_needUpdateClient"),
                I18N.GetText("btn_yes"),
                I18N.GetText("btn_later"),
                DialogOptions.AutoClose);

            yield return dialog.WaitForClose();

            if (dialog.IsConfirmed)
            {
                // Only Android and iOS open a store page; on any other platform, confirming just
                // closes the dialog.
                if (UnityPlatform.IsAndroid)
                {
                    Application.OpenURL("market://details?id=com.example.runwaystory");
                }
                else if (UnityPlatform.IsIOS)
                {
                    Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
                }
            }
        }

        IEnumerator ShowUpdateRecommendDialog()
        {
            // The day is saved before the dialog appears, so choosing "later" still counts as
            // having been shown the recommendation today.
            BasicStorage.LastUpdateRecommendedTime = TimeModule.Now();
            StorageModule.Save<BasicStorage>();

            var dialog = BasicDialog.Show(
                string.Empty,
                I18N.GetText("desc_recommendUpdateClient"),
                I18N.GetText("btn_yes"),
                I18N.GetText("btn_later"),
                DialogOptions.AutoClose);

            yield return dialog.WaitForClose();

            if (dialog.IsConfirmed)
            {
                if (UnityPlatform.IsAndroid)
                {
                    Application.OpenURL("market://details?id=com.example.runwaystory");
                }
                else if (UnityPlatform.IsIOS)
                {
                    Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
                }
            }
        }

        void UpdateFacebookButton()
        {
            if (!connectionModule.IsLoginTriedCurrentAccount || inputBlockModule.IsBlocked)
            {
                facebookAccountButton.SetActive(false);
                facebookDescTextTr.SetActive(false);
                return;
            }

            // The link button appears only when the player is logged in, the server is open and
            // Facebook is not yet connected.
            if (toyModule.IsLogined && serverModule.IsOpened && !toyModule.IsSnsConnected(NPSnsType.NPSnsFacebook))
            {
                facebookAccountButton.SetActive(true);
                facebookDescTextTr.SetActive(true);
                // The coin tag is shown only while the server holds no SNS id.
                facebookCoinTagTr.SetActive(serverModule.SnsId.IsNullOrEmpty());
                // On iOS builds the label is replaced; other platforms keep the label already on
                // the button.
                if (UnityPlatform.IsForIOS)
                {
                    TextExForLocalize.SetLocalizedText(facebookAccountButtonText, "btn_saveProgress");
                }
            }
            else
            {
                facebookAccountButton.SetActive(false);
                facebookDescTextTr.SetActive(false);
            }
        }
    }
}
