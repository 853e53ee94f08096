/*
 * Drives the login flow for the platform account and the game server. Open runs ConnectChore,
 * which may first fetch a server name, logs in to ToyModule with one retry, and then opens
 * ServerModule. Handlers for ToyModule, ServerModule and download messages keep the public status
 * flags and the block data current, and each one dispatches Updated. The static WaitForLoginReturn
 * wraps TryLoginChore. That chore blocks input, waits for ServerModule.AssureLogin, and on failure
 * shows a block, update or network dialog before returning false. The NPSNComplete funnel is sent
 * when the download and the platform login have both succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MT.Model;
using Melvezo;

namespace MT
{
    public class ConnectionModule : Module
    {
        /// <summary>
        /// The numeric values are shown to the player as "(CODE:n)" in the network failure dialog.
        /// </summary>
        public enum FailReason
        {
            None = -1,

            NotReachable = 1000,

            ToyLoginFailed = 1001,

            ServerLoginFailed = 1002,

            ToyModuleNotFound = 1003,
        }

        public bool IsLoginTried;
        public bool IsLoginTriedCurrentAccount;
        public bool IsUpdateRequired;
        public bool IsUpdateRecommended;
        public bool IsMaybeMaintenance;

        [Injection]
        ToyModule toyModule = null;

        [Injection]
        ServerModule serverModule = null;

        bool isDownloadCompleted = false;
        bool isToyLogined = false;

        bool isServerResolved = false;

        /// <summary>
        /// Filled only from a ServerModule.Closed message that reports a block; isBlocked guards
        /// the two fields below.
        /// </summary>
        bool isBlocked;
        DateTime blockEndDateUtc;
        string blockReason;

        public class Updated : MessageBase
        {
            public bool IsUpdateRequired;
            public bool IsMaybeMaintenance;
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        public void Open()
        {
            Chore.Execute(ConnectChore);
        }

        public static ChoreReturnEnumerator<bool> WaitForLoginReturn(bool allowInputIfSuccess = false)
        {
            return ChoreReturn.Call(TryLoginChore(allowInputIfSuccess));
        }

        static IEnumerator<ChoreReturn<bool>> TryLoginChore(bool allowInputIfSuccess)
        {
            // No network means no login attempt, just the dialog and then a false result once it
            // closes.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Dialog dlg = ShowNetworkFailedDialog(FailReason.NotReachable);
                yield return ChoreReturn.Control(DialogEx.WaitForClose(dlg));
                yield return ChoreReturn.Return(false);
                yield break;
            }

            ServerModule serverModule = GameSystem.FindModule<ServerModule>();
            // Shows no message when the server is already open, and the connection-failure text
            // otherwise. Input stays blocked until one of the Allow calls below.
            InputBlockModule.Block(serverModule.IsOpened ? string.Empty : I18N.GetText("desc_failConnectServer"), InputBlockModule.Style.Background | InputBlockModule.Style.Waiting, false);

            yield return ChoreReturn.Control(ServerModule.AssureLogin());

            if (serverModule.IsOpened == false)
            {
                InputBlockModule.Allow(false);
                ConnectionModule connModule = GameSystem.FindModule<ConnectionModule>();
                if (connModule != null && connModule.isBlocked)
                {
                    // restrict dialog
                    string desc;
                    // An end date in the year 2050 selects the dialog_restrict_forever text. Any
                    // other date shows the remaining days.
                    if (connModule.blockEndDateUtc.Year == 2050)
                    {
                        desc = I18N.GetText("dialog_restrict_forever");
                    }
                    else
                    {
                        TimeSpan span = connModule.blockEndDateUtc - TimeModule.UtcNow();
                        // Whole days left plus one, truncated. For example, 2.3 days shows 3, and
                        // 0.4 days shows 1.
                        desc = string.Format(I18N.GetText("dialog_restrict"), (int)(span.TotalDays+1));
                    }
                    
                    int reasonNum = connModule.blockReason.ToInt();
                    string reasonDesc = string.Empty;
                    // Only reason numbers 1 through 6 add a localized reason line; other values
                    // show no reason.
                    if(0 < reasonNum && reasonNum < 7)
                    {
                        reasonDesc = "\n" + I18N.GetText(string.Format("desc_restrictReason{0}", reasonNum));
                    }

                    BasicDialog blockDlg = BasicDialog.Show(desc + reasonDesc, I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                    yield return ChoreReturn.Control(DialogEx.WaitForClose(blockDlg));
                    AppStateModule appStateModule = Melvezo.GameSystem.FindModule<AppStateModule>();
                    // After the block dialog, any screen other than Title is left by an ExitCall
                    // with ForceToReturnTitle set.
                    if (appStateModule != null && appStateModule.CurrentState != AppStateModule.State.Title)
                    {
                        AppStateModule.ExitCall msg = new AppStateModule.ExitCall();
                        msg.ForceToReturnTitle = true;
                        msg.Dispatch();
                    }
                    yield return ChoreReturn.Return(false);
                    yield break;
                }
                else
                {
                    if (connModule != null && connModule.IsUpdateRequired)
                    {
                        BasicDialog dlg1 = BasicDialog.Show(string.Empty, I18N.GetText("desc_needUpdateClient"), I18N.GetText("btn_yes"), I18N.GetText("btn_later"), DialogOptions.AutoClose);
                        yield return ChoreReturn.Control(DialogEx.WaitForClose(dlg1));
                        // The store page opens only when the player confirms. The result is false
                        // either way, so the login counts as failed.
                        if (dlg1.IsConfirmed)
                        {
                            if (UnityPlatform.IsAndroid)
                            {
                                Application.OpenURL("market://details?id=APP_PACKAGE_ID");
                            }
                            else if (UnityPlatform.IsIOS)
                            {
                                Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
                            }
                        }
                        yield return ChoreReturn.Return(false);
                        yield break;
                    }
                    else
                    {
                        // The first failing check sets the code: a missing ToyModule gives 1003, a
                        // platform login that has not completed gives 1001, and anything else
                        // gives 1002.
                        FailReason reason = FailReason.None;
                        ToyModule toyModule = GameSystem.FindModule<ToyModule>();
                        if (toyModule == null)
                        {
                            reason = FailReason.ToyModuleNotFound;
                        }
                        else if (toyModule.IsLogined == false)
                        {
                            reason = FailReason.ToyLoginFailed;
                        }
                        else if (serverModule.IsOpened == false)
                        {
                            reason = FailReason.ServerLoginFailed;
                        }

                        Dialog dlg = ShowNetworkFailedDialog(reason);
                        yield return ChoreReturn.Control(DialogEx.WaitForClose(dlg));
                        yield return ChoreReturn.Return(false);
                        yield break;
                    }
                }
            }
            // On success, input is released only when the caller asks for it. Otherwise the caller
            // must release the block itself.
            if (allowInputIfSuccess) InputBlockModule.Allow(false);
            yield return ChoreReturn.Return(true);
        }

        [Handler]
        void Handler(ToyModule.LoginFinished msg)
        {
            // A failed platform login counts as a tried login. A successful one is marked only
            // when the server opens.
            if (!msg.Success)
            {
                IsLoginTried = true;
                IsLoginTriedCurrentAccount = true;
            }
            isToyLogined = msg.Success;
            new Updated().Dispatch();
            SendNpsnFunnel();
        }

        [Handler]
        void Handler(ToyModule.LogoutFinished msg)
        {
            IsLoginTriedCurrentAccount = false;

            // A logout or an account change closes the server session so that the next login runs
            // for the new account.
            serverModule.Close();
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ToyModule.AccountChanged msg)
        {
            IsLoginTriedCurrentAccount = false;
            serverModule.Close();
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ServerModule.Opened msg)
        {
            IsLoginTried = true;
            IsLoginTriedCurrentAccount = true;
            IsUpdateRecommended = msg.IsUpdatedRecommended;
            isBlocked = false;
            new Updated().Dispatch();
        }

        [Handler]
        void Handler(ServerModule.Closed msg)
        {
            IsLoginTried = true;
            IsLoginTriedCurrentAccount = true;
            // IsUpdateRequired is only ever set to true here, so once a low version is reported it
            // stays set.
            if (msg.IsVersionLow) IsUpdateRequired = true;
            IsMaybeMaintenance = msg.IsVersionHigh;
            isBlocked = msg.IsBlocked;
            // Block end date and reason are stored only when blocked. Older values may remain but
            // are read only while isBlocked is true.
            if (isBlocked)
            {
                blockEndDateUtc = msg.BlockEndDateUtc;
                blockReason = msg.BlockReason;
            }
            new Updated()
            {
                IsUpdateRequired = IsUpdateRequired,
                IsMaybeMaintenance = IsMaybeMaintenance,
            }.Dispatch();
        }

        [Handler]
        void Handler(LoadingController.DLCReady msg)
        {
            // SendNpsnFunnel runs even on a failed download; it sends nothing until both flags are
            // true.
            if (msg.Success)
            {
                toyModule.SendFunnel("Download2_Complete");
                isDownloadCompleted = true;
            }
            SendNpsnFunnel();
        }

        IEnumerator ConnectChore()
        {
            // The flag is set after the first attempt whatever its outcome, so server resolution
            // runs at most once per module.
            if (isServerResolved == false)
            {
                yield return ResolveServerChore();
                isServerResolved = true;
            }

            // Platform login happens only in player builds and only when not already logged in.
            if (UnityPlatform.IsPlayer && toyModule.IsLogined == false)
            {
                toyModule.AddCsInfo("Version", GameSystem.Config["Variant"] + "-" + GameSystem.Config["Version"]);
                toyModule.Login(false);

                ChoreSignalMessages<ToyModule.LoginFinished, ToyModule.OnLoadingLoginFailed> c;
                // Waits for whichever comes first, a finished login or a failure during loading.
                yield return c = WaitFor.Messages<ToyModule.LoginFinished, ToyModule.OnLoadingLoginFailed>();

                // A loading failure gets one more login attempt. Any failed login ends the chore
                // without opening the server.
                if (c.Message2 != null)
                {
                    toyModule.Login(false);
                    ChoreSignalMessage<ToyModule.LoginFinished> c2;
                    yield return c2 = WaitFor.Message<ToyModule.LoginFinished>();
                    if (c2.Message.Success == false)
                    {
                        yield break;
                    }
                }
                else if (c.Message1 != null && c.Message1.Success == false)
                {
                    yield break;
                }
            }

            serverModule.Open();
        }

        IEnumerator ResolveServerChore()
        {
            // Only the iOS Live variant resolves its server name.
            if (UnityPlatform.IsIOS == false) yield break;
            if (GameSystem.IsConfigCase("Variant", "Live") == false) yield break;

            string version = GameSystem.Config["Version"];
            // For example, Version "1.2.0" requests "1.2.0.txt" under ServerSignPostUrl.
            string signPostPath = UnityPath.WebCombine(AppKey.ServerSignPostUrl, version + ".txt");

            BestHTTP.HTTPRequest httpReq = new BestHTTP.HTTPRequest(new Uri(signPostPath));
            yield return WaitFor.Http(httpReq);
            BestHTTP.HTTPResponse httpResp = httpReq.Response;
            // One retry after one second. A second failure keeps the configured ServerName.
            if (httpResp == null || !httpResp.IsSuccess)
            {
                yield return WaitFor.Seconds(1.0f);
                httpReq = new BestHTTP.HTTPRequest(new Uri(signPostPath));
                yield return WaitFor.Http(httpReq);
                httpResp = httpReq.Response;
            }

            if (httpResp != null && httpResp.IsSuccess)
            {
                string serverName = httpResp.DataAsText;
                // A non-empty response body replaces Config["ServerName"] before ServerModule.Open
                // runs.
                if (!serverName.IsNullOrEmpty())
                {
                    GameSystem.Config["ServerName"] = serverName;
                }
            }
        }

        void SendNpsnFunnel()
        {
            // Every call made while both flags are true sends the funnel, for example again after
            // a later successful login.
            if (isDownloadCompleted && isToyLogined)
            {
                toyModule.SendFunnel("NPSNComplete");
            }
        }

        static Dialog ShowNetworkFailedDialog(FailReason r)
        {
            PrefabDialog dlg = PrefabDialog.Show("UI/DisconnectDialog", DialogOptions.AutoClose);
            // Moves the dialog's Y anchor to 50 and appends the code, for example " (CODE:1001)"
            // for ToyLoginFailed.
            dlg.Tr.anchoredPosition = dlg.Tr.anchoredPosition.OverrideY(50.0f);
            Text txt = dlg.Tr.FindChildByPath<Text>("DescText");
            txt.SetText(I18N.GetText("desc_checkNetwork3") + string.Format(" (CODE:{0})", (int)r));

            return dlg;
        }
    }
}
