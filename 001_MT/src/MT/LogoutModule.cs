/*
 * Handles logout and account withdrawal and wipes local save data. The Logout coroutine waits for
 * login, blocks input, saves, restarts the server connection, then runs ToyModule logout or
 * unregistration; each wait has a five-second limit and ends in a failure dialog. The
 * LogoutFinished handler and two counters tell the coroutine when a successful logout arrives
 * after its own attempt. On success, or whenever ToyModule reports AccountChanged, five storages
 * are reset and deleted and AccountCleared is dispatched, which LocalPushModule answers by
 * cancelling all local pushes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using MT.Model;
using WELVIVIK;
using MT.Protocol;

namespace MT
{
    public class LogoutModule : Module
    {
        [Injection] private ToyModule toyModule;
        [Injection] private ServerModule serverModule;
        [Injection] private ConnectionModule connectionModule;

        /// <summary>
        /// Logging is on only outside the Live variant.
        /// </summary>
        private bool isLogEnabled;

        /// <summary>
        /// toyLogoutTryIndex counts attempts, and currentToyLogoutIndex catches up on each
        /// error-free LogoutFinished. A success that arrives before this attempt's increment leaves
        /// the two unequal, so only results after the increment end the wait.
        /// </summary>
        private int toyLogoutTryIndex = 0;
        private int currentToyLogoutIndex = 0;

        public override void OnRegistered()
        {
            isLogEnabled = !GameSystem.IsConfigCase("Variant", "Live");
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        private void Handler(ToyModule.AccountChanged msg)
        {
            // AccountChanged wipes data at once, without the server restart or any dialog.
            DataMakeDefault();
            new AccountCleared().Dispatch();
        }

        [Handler]
        private void Handler(ToyModule.LogoutFinished msg)
        {
            if (NPErrorCode.NPNoError == msg.ErrorCode)
                currentToyLogoutIndex = toyLogoutTryIndex;
        }

        public class AccountCleared : MessageBase { }

        public IEnumerator Logout(bool unregister = false)
        {
            var waitForLogin = ConnectionModule.WaitForLoginReturn(false);
            yield return waitForLogin;
            // Gives up silently when the login wait reports false.
            if (false == waitForLogin.Value)
                yield break;
            
            // Input stays blocked from here on. Every failure path allows input again before
            // showing its dialog, so the dialog can be tapped.
            InputBlockModule.Block(string.Empty, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            StorageModule.SaveAllNow();

            // Closes, waits one frame, then reopens, and requires a fresh Opened message within 5
            // s.
            serverModule.Close();
            Log("SERVER CLOSED");

            yield return WaitFor.Update();

            serverModule.Open();
            Log("SERVER OPEN");
            
            var waitServerOpen = WaitFor.Message<ServerModule.Opened>();
            waitServerOpen.Expire(5f);
            yield return waitServerOpen;

            if (waitServerOpen.IsExpired)
            {
                Log("SERVER OPEN EXPIRED");
                InputBlockModule.Allow(false);
                yield return LogoutFailedDialog();
                yield break;
            }
            else
                Log("SERVER OPENED");

            toyLogoutTryIndex++;

            if (unregister)
            {
                var unregisterReq = new CancelMembershipReq();
                yield return WaitFor.Reply(unregisterReq);

                // The server must confirm withdrawal before UnregisterService is called.
                if (!unregisterReq.Success)
                {
                    InputBlockModule.Allow(false);
                    yield return LogoutFailedDialog();
                    yield break;
                }

                toyModule.UnregisterService();
            }
            else
                toyModule.Logout();

            Log("TOY LOGOUT");

            float logoutExpire = 5f;
            // Waits up to 5 s of frame time, roughly 300 frames at 60 fps.
            while (0f < logoutExpire && toyLogoutTryIndex != currentToyLogoutIndex)
            {
                logoutExpire -= Time.deltaTime;
                yield return WaitFor.Update();
            }

            if (toyLogoutTryIndex != currentToyLogoutIndex)
            {
                Log("TOY LOGOUT FAILED");
                InputBlockModule.Allow(false);
                yield return LogoutFailedDialog();
                yield break;
            }
            else
                Log("TOY LOGOUTED");

            // Data is wiped only after the logout is confirmed.
            DataMakeDefault();
            Log("DATA CLEAR");

            InputBlockModule.Allow(false);
            new AccountCleared().Dispatch();

            Log("FINISHED");

            // The connection is reopened last, after every listener has seen AccountCleared.
            connectionModule.Open();
            Log("CONNECTION OPEN");
        }

        private void DataMakeDefault()
        {
            // The server is closed first; then each of the five storages is reset to defaults and
            // its saved copy deleted.
            serverModule.Close();

            StorageModule.MakeDefault<BasicStorage>();
            StorageModule.MakeDefault<CostumeStorage>();
            StorageModule.MakeDefault<StoryStorage>();
            StorageModule.MakeDefault<StashStorage>();
            StorageModule.MakeDefault<SyncStorage>();

            StorageModule.Delete<BasicStorage>();
            StorageModule.Delete<CostumeStorage>();
            StorageModule.Delete<StoryStorage>();
            StorageModule.Delete<StashStorage>();
            StorageModule.Delete<SyncStorage>();
        }

        private void Log(string str)
        {
            if (isLogEnabled)
                Debug.Log("LOGOUT : " + str);
        }

        [DevCommand("INAPP & TOY", "로그아웃")]
        private void DevLogout()
        {
            // Dev commands work only in player builds and call ToyModule directly, skipping the
            // data wipe.
            if (false == UnityPlatform.IsPlayer)
                return;

            toyModule.Logout();
        }

        [DevCommand("INAPP & TOY", "계정 탈퇴")]
        private void DevUnregisterService()
        {
            if (false == UnityPlatform.IsPlayer)
                return;

            toyModule.UnregisterService();
        }

        private IEnumerator LogoutFailedDialog()
        {
            // The coroutine waits until the auto-closing dialog is dismissed.
            yield return BasicDialog.Wait(
                title: String.Empty,
                content: I18N.GetText("dialog_logoutFailed"),
                ok: I18N.GetText("btn_ok"),
                options: DialogOptions.AutoClose
            );
        }
    }
}
