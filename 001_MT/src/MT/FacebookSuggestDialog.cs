/*
 * Offers to link the account to Facebook. Setup picks Android-specific or general texts, records
 * when the offer was shown, increments a counter and saves both at once. OK asks the SNS module to
 * connect, waits for the link result, and on success starts a mail check and confirms. While
 * linking is in progress, the close button does nothing.
 */
namespace MT
{
    using System.Collections;
    using Melvezo;
    using MT.Model;
    using WELVIVIK;
    using UnityEngine;
    using UnityEngine.UI;

    public class FacebookSuggestDialog : Dialog
    {
        public override string PrefabName => "UI/FacebookSuggestDialog";

        [Injection]
        private ToyModule toyModule;

        protected Text DescText;
        protected Text BtnText;

        private bool isLinking = false;

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            DescText = Tr.FindChildByPath<Text>("Image/DescText");
            BtnText = Tr.FindChildByPath<Text>("OkButton/BtnText");

            if (UnityPlatform.IsAndroid)
            {
                // On Android the texts ask for a Facebook login; on other platforms they speak of
                // saving progress.
                DescText.SetLocalizedText("dialog_facebookConnectNeededShort");

                BtnText.SetLocalizedText("btn_optionFacebookLogin");
            }
            else
            {
                DescText.SetLocalizedText("desc_facebookSaveProgress");

                BtnText.SetLocalizedText("btn_saveProgress");
            }

            // Each setup stamps the show time and increments the count, and both are saved
            // immediately.
            BasicStorage.LastFacebookSuggestTime = TimeModule.Now();
            BasicStorage.FacebookSuggestCount++;
            StorageModule.Save<BasicStorage>();

            return true;
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
        }

        [Handler("./OkButton", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            this.isLinking = true;
            if (UnityPlatform.IsPlayer)
            {
                // If the connect request fails to start, there is no result to wait for, so the
                // flag is cleared and the handler ends.
                if(toyModule.ConnectToSns(NPSnsType.NPSnsFacebook) == false)
                {
                    this.isLinking = false;
                    yield break;
                }

                // The waiter is created first, and its Message field holds the link result once
                // the yield completes.
                var result = WaitFor.Message<ToyModule.AccountLinkResult>();
                yield return result;

                if(result.Message.Result)
                {
                    // A mail check is requested 5 times, 3 s apart, then the dialog confirms.
                    new MT.MailModule.CheckMail { Count = 5, Interval = 3.0f }.Dispatch();
                    Confirm(DialogConfirmType.Ok);
                }
            }
            else
            {
                // When not running as a player build, a plain notice dialog is shown instead of
                // trying to link.
                yield return BasicDialog.Wait(string.Empty, I18N.GetText("유니티 에디터 모드에서는 동작하지 않습니다"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);
            }

            // Reached after a failed link result or the editor notice; the dialog stays open and
            // the close button works again.
            this.isLinking = false;
        }

        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // Ignored while linking so the dialog is not cancelled during a link in progress.
            if (this.isLinking)
                return;

            Cancel(DialogCancelType.Cancel);
        }

        public static FacebookSuggestDialog Show()
        {
            var dlg = new FacebookSuggestDialog
            {
                Options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside,
            };

            DialogModule.Show(dlg);
            return dlg;
        }
    }
}
