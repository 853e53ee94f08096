/*
 * Manages the client's connection and login to the game server on top of the SSE module, tracking
 * it as Closed, Opening or Opened. Open marks the state Opening and connects to the endpoint
 * chosen by DecideEndpoint. When the SSE layer reports it is open, a LoginReq filled by the
 * Set*Params helpers is sent, then the sync, backup and friend login-task requests run in that
 * order. Only when all of them pass does the state become Opened and an Opened message go out; any
 * failure closes the SSE connection, whose Closed handler resets the state and dispatches Closed
 * with version and block details. AssureLogin and AssureLoginOrExit are coroutines other code
 * yields on to bring the connection up first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Melvezo;
using MT.Model;
using MT.Protocol;
using UnityEngine;

namespace MT
{
    public class ServerModule : Module
    {
        #region Message
        /// <summary>
        /// Dispatched only after the login reply and all three login tasks have passed;
        /// IsUpdatedRecommended is copied from the login reply.
        /// </summary>
        public class Opened : MessageBase
        {
            public bool IsUpdatedRecommended;
        }

        /// <summary>
        /// Dispatched on every SSE close, including aborted logins; the flags come from the close
        /// reason and from the LoginResult detail.
        /// </summary>
        public class Closed : MessageBase
        {
            public bool IsVersionLow;
            public bool IsVersionHigh;
            public bool IsBlocked;
            public DateTime BlockEndDateUtc;
            public string BlockReason;
        }

        /// <summary>
        /// Sent in this order by the SSE Opened handler; the login is aborted only when a reply
        /// reports IsHandledButFailed.
        /// </summary>
        public class LoginTaskSyncReq : SuccessRequestBase { }
        public class LoginTaskBackupReq : SuccessRequestBase { }
        public class LoginTaskFriendReq : SuccessRequestBase { }

        #endregion
        
        #region Properties and Fields

        /// <summary>
        /// Moves Closed to Opening in Open, to Opened at the end of the login handler, and back to
        /// Closed through Close or the SSE Closed handler.
        /// </summary>
        public State CurrentState { get; private set; }
        public string ServerName;
        /// <summary>
        /// These login results keep their last values after the connection closes.
        /// </summary>
        public DateTime ServerTimeUtc;
        public bool IsUserCreated;
        public long UserId;
        public string SnsId;
        public bool UseModuleLog;

        [Injection] private ToyModule toy;
        [Injection] private SSEModule sse;
        private SSEProtocol protocol;
        /// <summary>
        /// Stays empty until the asynchronous advertising-id callback runs, so a login sent before
        /// that carries an empty AdId.
        /// </summary>
        private string adId = string.Empty;

        public bool IsClosed { get { return CurrentState == State.Closed; } }
        public bool IsOpening { get { return CurrentState == State.Opening; } }
        public bool IsOpened { get { return CurrentState == State.Opened; } }

        #endregion
        #region Module 구현

        /// <summary>
        /// The protocol is prepared first because Open and Close do nothing while it is null.
        /// </summary>
        public override void OnRegistered()
        {
            PrepareProtocol();
            CurrentState = State.Closed;

            Application.RequestAdvertisingIdentifierAsync(AdIdCallback);
        }

        public override void OnUnregistering()
        {
            Close();
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns silently without a protocol, when a player build is not yet logged in through
        /// the toy module, or when not Closed, so repeated calls while Opening or Opened are
        /// ignored.
        /// </summary>
        public void Open()
        {
            if (protocol == null)
                return;

            if (UnityPlatform.IsPlayer && !toy.IsLogined)
                return;

            if (IsClosed == false)
                return;

            CurrentState = State.Opening;
            sse.Open(DecideEndpoint(), null);
        }

        /// <summary>
        /// Marks Closed at once; the SSE Closed message that may follow sets Closed again and
        /// dispatches this module's Closed message.
        /// </summary>
        public void Close()
        {
            if (protocol == null)
                return;

            if (IsClosed)
                return;

            CurrentState = State.Closed;
            sse.Close();
        }

        /// <summary>
        /// Returns no result: it gives up quietly after a failed step or a 5-second wait, so
        /// callers must check IsOpened afterwards.
        /// </summary>
        public static IEnumerator AssureLogin()
        {
            var conModule = GameSystem.FindModule<ConnectionModule>();
            if (conModule == null)
                yield break;
            if (conModule.IsLoginTried && (conModule.IsUpdateRequired || conModule.IsMaybeMaintenance))
                yield break;   // 이미 로그인 시도를 했었고 업데이트가 필요한 상태인 경우는 동작하지 않음

            if (UnityPlatform.IsPlayer)
            {
                var toy = GameSystem.FindModule<ToyModule>();
                if (toy == null)
                    yield break;
                if (!toy.IsLogined)
                {
                    // The toy login is given 5 seconds; expiry or an unsuccessful LoginFinished
                    // ends the coroutine without opening the server.
                    toy.AddCsInfo("Version", GameSystem.Config["Variant"] + "-" + GameSystem.Config["Version"]);
                    toy.Login(false);
                    var toyWait = WaitFor.Message<ToyModule.LoginFinished>(null);
                    toyWait.Expire(5.0f);
                    yield return toyWait;
                    if (toyWait.IsExpired || (toyWait.Message != null && toyWait.Message.Success == false))
                        yield break;
                }
            }

            var sse = GameSystem.FindModule<SSEModule>();
            if (sse == null)
                yield break;
            var server = GameSystem.FindModule<ServerModule>();
            if (server == null)
                yield break;
            if (server.IsOpened)
                yield break;

            // When the state is Opening no new Open is issued, but the wait below still runs for
            // the connection already in progress.
            if (server.IsClosed)
                server.Open();

            // Resumes on whichever comes first: Opened, Closed or the 5-second expiry.
            var wait = WaitFor.Messages();
            wait.Kind<Opened>(null, HandlerPriority.Default);
            wait.Kind<Closed>(null, HandlerPriority.Default);
            wait.Expire(5.0f);
            yield return wait;
        }

        /// <summary>
        /// If AssureLogin leaves the server not Opened, the given request is answered with failure
        /// and Exit.AllChoreChain is yielded.
        /// </summary>
        public static IEnumerator AssureLoginOrExit(SuccessRequestBase effReq)
        {
            yield return AssureLogin();
            var server = GameSystem.FindModule<ServerModule>();
            if (server.IsOpened == false)
            {
                effReq.ReplyResult(false);
                yield return Exit.AllChoreChain();
            }
        }

        #endregion
        #region Handlers

        /// <summary>
        /// Runs the login sequence once the SSE connection is up; CurrentState stays Opening until
        /// every step passes.
        /// </summary>
        [Handler]
        IEnumerator Handler(SSEModule.Opened msg)
        {
            var loginReq = new LoginReq();
            SetVersionParams(loginReq);
            SetAccountParams(loginReq);
            SetUserInformationParams(loginReq);
            SetPlayInformationParams(loginReq);
            SetDevelopmentParam(loginReq);

            yield return WaitFor.Reply(loginReq, null);
            // Closing here makes the SSE layer report Closed, which moves this module to Closed
            // and dispatches Closed.
            if (loginReq.Success == false)
            {
                sse.Close();
                yield break;
            }

            ServerName = loginReq.ServerName;
            ServerTimeUtc = loginReq.ServerTime;
            IsUserCreated = loginReq.IsNewUser;
            UserId = loginReq.UserId;
            SnsId = loginReq.SnsId;

            // LoginTask
            var syncReq = new LoginTaskSyncReq();
            yield return WaitFor.Reply(syncReq, null);
            if (syncReq.IsHandledButFailed)
            {
                Debug.LogError("LoginFailed: LoginTaskSyncReq FAILED!");
                sse.Close();
                yield break;
            }

            var backupReq = new LoginTaskBackupReq();
            yield return WaitFor.Reply(backupReq, null);
            if (backupReq.IsHandledButFailed)
            {
                Debug.LogError("LoginFailed: LoginTaskBackupReq FAILED!");
                sse.Close();
                yield break;
            }

            var friendReq = new LoginTaskFriendReq();
            yield return WaitFor.Reply(friendReq, null);
            if (friendReq.IsHandledButFailed)
            {
                Debug.LogError("LoginFailed: LoginTaskFriendReq FAILED!");
                sse.Close();
                yield break;
            }
            
            // The only place the state becomes Opened.
            CurrentState = State.Opened;
            var openedMsg = new Opened();
            openedMsg.IsUpdatedRecommended = loginReq.IsUpdatedRecommended;
            openedMsg.Dispatch(null);
        }

        [Handler]
        void Handler(SSEModule.Closed msg)
        {
            // Any SSE close, requested or not, returns the state to Closed so Open can run again.
            CurrentState = State.Closed;

            var closedMsg = new Closed();
            closedMsg.IsVersionLow = msg.Reason == SSEModule.CloseReason.VersionLow;
            closedMsg.IsVersionHigh = msg.Reason == SSEModule.CloseReason.VersionHigh;

            // With no LoginResult detail, only the close reason sets the flags.
            var loginResultStr = msg.Details.GetOrDefault("LoginResult");
            if (loginResultStr.IsNullOrEmpty() == false)
            {
                var loginResult = loginResultStr.ToEnum<LoginResult>(false);
                switch (loginResult)
                {
                    // UpdateRequired also counts as version-low, even when the SSE close reason
                    // was something else.
                    case LoginResult.UpdateRequired:
                        closedMsg.IsVersionLow = true;
                        break;
                    case LoginResult.Blocked:
                        closedMsg.IsBlocked = true;
                        var loginMessage = msg.Details.GetOrDefault("LoginMessage");
                        KeyValueLine line = new KeyValueLine(loginMessage);
                        long blockEndDateBinary = line.GetLong("BlockEndDate");
                        // BlockEndDate is stored as a DateTime binary value, so FromBinary
                        // restores it including its Kind.
                        closedMsg.BlockEndDateUtc = DateTime.FromBinary(blockEndDateBinary);
                        closedMsg.BlockReason = line["BlockReason"];
                        break;
                }
                // Logged for every parsed LoginResult, including values the switch does not
                // handle.
                Debug.LogError("LoginFailed: " + loginResult + " / " + msg.Details.GetOrDefault("LoginMessage"));
            }
            closedMsg.Dispatch(null);
        }

        #endregion
        #region Inner Methods

        /// <summary>
        /// Only the identifier is kept; the tracking flag and error text are ignored.
        /// </summary>
        void AdIdCallback(string advertisingid, bool trackingenabled, string errormsg)
        {
            adId = advertisingid;
        }

        void PrepareProtocol()
        {
            // If the default protocol is not an SSEProtocol, protocol stays null and the module
            // never opens.
            protocol = GameSystem.AssemblyCatalog.CreateDefaultProtocol() as SSEProtocol;
            if (protocol == null)
            {
                Debug.LogError("ServerModule.OnRegistered(): Protocol not found.");
                return;
            }

            sse.SetProtocol(protocol);
        }

        /// <summary>
        /// Precedence is the editor's local server, then the ServerIp config, then ServerName. A
        /// missing ServerName counts as "Dev", matching is case-insensitive, and unknown names fall
        /// to the local address. For "live" each call picks one of two hosts with a coin toss.
        /// </summary>
        string DecideEndpoint()
        {
            if (ApplicationEx.IsEditingMode)
            {
                if (DevEnvironmentModule.DetectLocalServer())
                    return "127.0.0.1:29992";
            }

            var config = GameSystem.Config.Get("ServerIp");
            if (config.IsNullOrEmpty() == false)
                return config;

            var serverName = GameSystem.Config["ServerName"] ?? "Dev";
            switch (serverName.ToLower())
            {
                case "local":
                default:
                    return "127.0.0.1:29992";
                case "dev":
                    return "203.0.113.10:51400";
                case "test":
                    return "203.0.113.10:51401";
                case "ios":
                    return "203.0.113.10:51402";
                case "fb":
                    return "203.0.113.10:51403";
                case "live":
                    return RandomEx.CoinToss() ? "game-server.example:17310" : "game-server.example:17311";
            }
        }

        #endregion
        #region Set Helper - LoginReq

        void SetVersionParams(LoginReq req)
        {
            req.ClientVersion = GameSystem.Config["Version"];
            req.ProtocolVersion = protocol.Version;
        }

        /// <summary>
        /// In the editor the device identifier and name are the account, and UseSecondAccount
        /// appends "(2)" to both so one machine can log in as a second account. On devices the
        /// values come from the toy module; on Android only the guest login type maps to
        /// AccountLink.Guest, and on other platforms the link is never Guest.
        /// </summary>
        void SetAccountParams(LoginReq req)
        {
            if (UnityPlatform.IsEditor)
            {
                req.LoginKey = SystemInfo.deviceUniqueIdentifier;
                req.UserName = SystemInfo.deviceName;
                req.Secret = AppKey.AdminSecret;
                req.NpToken = string.Empty;
                req.WelvivikCode = string.Empty;
                req.AccountLink = AccountLink.None;
                if (GameSystem.IsConfigOn("UseSecondAccount"))
                {
                    req.LoginKey += "(2)";
                    req.UserName += "(2)";
                }
            }
            else
            {
                req.LoginKey = toy.Npsn;
                req.UserName = toy.NpUserName ?? (toy.IsGuest ? "Guest" : "(Unnamed)");
                req.Secret = string.Empty;
                req.NpToken = toy.NpToken;
                req.WelvivikCode = toy.WelvivikCode;
                if (UnityPlatform.IsForAndroid)
                    req.AccountLink = toy.CurrentLoginType == WELVIVIK.NPLoginType.NPLoginGuest ? AccountLink.Guest : AccountLink.Google;
                else
                    req.AccountLink = toy.CurrentLoginType == WELVIVIK.NPLoginType.NPLoginGoogle ? AccountLink.Google : AccountLink.Apple;
            }
        }

        void SetUserInformationParams(LoginReq req)
        {
            // The editor sends fixed market and region values; the remaining fields are filled the
            // same way on every platform.
            if (UnityPlatform.IsEditor)
            {
                req.Market = "None";
                req.Country = "Korea";
                req.CountryCode = "KR";
                req.Locale = "KO_KR";
            }
            else
            {
                req.Market = UnityPlatform.IsForAndroid ? "PlayStore" : "AppStore";
                req.Country = toy.Country.ToString();
                req.CountryCode = toy.CountryCode;
                req.Locale = toy.Locale.ToString();
            }

            req.LangCode = BasicStorage.GetLangCode();
            req.OS = SystemInfo.operatingSystem;
            req.Device = SystemInfo.deviceModel;
            req.Ip = GetIpAddress();
            req.AdId = adId;
            // Taken from the device's local clock, not from the server time.
            req.ClockTime = DateTime.Now.ToClockTime();
        }

        /// <summary>
        /// Returns the first IPv4 address in the DNS entry for the local host name, or an empty
        /// string when there is none.
        /// </summary>
        private static string GetIpAddress()
        {
            var myHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var anAddress in myHostEntry.AddressList)
            {
                if (anAddress.AddressFamily == AddressFamily.InterNetwork)
                    return anAddress.ToString();
            }
            return string.Empty;
        }

        void SetPlayInformationParams(LoginReq req)
        {
            req.HeartCount = Heart.CurrentState.Count;
        }

        /// <summary>
        /// Field signatures are sent only when the CheckProtocolFieldSignature config is on.
        /// </summary>
        void SetDevelopmentParam(LoginReq req)
        {
            if (GameSystem.IsConfigOn("CheckProtocolFieldSignature"))
                req.ProtocolFieldSignature = protocol.FieldSignatures();
        }

        #endregion
        #region Internal & DevCommand
        void PrintLog(string str)
        {
            if (UseModuleLog)
                Debug.Log(str);
        }

        /// <summary>
        /// Declared order is Closed, Opening, Opened, so Closed is the default value.
        /// </summary>
        public enum State
        {
            Closed,
            Opening,
            Opened,
        }
        #endregion
    }

}
