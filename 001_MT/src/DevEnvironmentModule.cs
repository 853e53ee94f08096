/*
 * Runs development-only features for the game client as a module. On registration it may start a
 * local server and turn on Slack remote logging, depending on GameSystem config. Its handlers show
 * connect and disconnect notices in the Dev variant. Dev-menu commands, exposed through DevCommand
 * attributes, record the UI camera to an animated GIF using the tunable values in
 * MT.Model.AniGifOptions, toggle or inspect the server connection, and send console or offerwall
 * requests. The request commands are coroutines that require an open connection and wait for the
 * reply before logging it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Melvezo;
using Debug = UnityEngine.Debug;

/// <summary>
/// 개발환경 모듈
/// </summary>
public class DevEnvironmentModule : Module {
    /// <summary>
    /// Marked PostInjection; of these fields, only aniGifModule is null-checked before use, so the
    /// server and toy commands assume injection succeeded.
    /// </summary>
    [PostInjection]
    private AniGifModule aniGifModule;

    [PostInjection]
    private ToyModule toyModule;

    [PostInjection]
    private MT.ServerModule serverModule;

    [PostInjection]
    private MT.SyncReportModule syncModule;

    /// <summary>
    /// 로컬에 띄워줄 서버 경로
    /// </summary>
#pragma warning disable CS0414
    private const string SERVER_MT_BIN_RELEASE_GAMESERVER_EXE = "Server/MT/Binary/Release/GameServer.exe";
#pragma warning restore CS0414


    /// <summary>
    /// 로컬에 띄울 경로로 ServerHost Binary 경로
    /// </summary>
    private const string HOST_BINARY_PATH = "Server/MT/Binary/Release/ServerHost.exe";


    /// <summary>
    /// 서버간의 Mutex값
    /// </summary>
    private const string SERVER_MUTEX_NAME = "MTServer_Mutex";

    /// <summary>
    /// The local launch is attempted only when ServerName is "local" (case-insensitive) and
    /// LaunchLocalServer is on, and only if no local server is detected first.
    /// </summary>
    public override void OnRegistered() {
        // 로컬 서버 가동
        if (GameSystem.Config["ServerName"].ToLower() == "local" && GameSystem.IsConfigOn("LaunchLocalServer")) {
            if (!DetectLocalServer()) {
                // After a successful launch the registering thread sleeps two seconds so the
                // server can accept a connection; this blocks everything else on that thread
                // meanwhile.
                if (LaunchLocalServer()) {
                    // 연결을 위해 2초간 대기
                    Thread.Sleep(2000);
                }
            }
        }

        // 슬랙 원격로그 활성화
        if(GameSystem.IsConfigOn("EnableSlackLog", defaultValue: false)) {
            // The same method is also a dev command, so it guards itself against registering a
            // second Slack output.
            EnableSlackRemoteLog();
        }
    }

    #region Handler
    /// <summary>
    /// 게임 종료시
    /// </summary>
    /// <param name="msg"></param>
    [Handler]
    private void Handler(Execution.Quitting msg) {
    }

    /// <summary>
    /// 서버연결이 열렸을 때
    /// </summary>
    /// <param name="msg"></param>
    [Handler]
    private void Handler(MT.ServerModule.Opened msg) {
        // Notices appear only when the Variant config is Dev; other variants connect silently.
        if(GameSystem.IsConfigCase("Variant", "Dev")) {
            NotificationModule.ShowMessage(string.Format(MT.Model.I18N.GetText("desc_connected") + " ({0})", serverModule.ServerName));
        }
    }

    /// <summary>
    /// 서버 연결이 닫혔을 때
    /// </summary>
    /// <param name="msg"></param>
    [Handler]
    private void Handler(MT.ServerModule.Closed msg) {
        if(GameSystem.IsConfigCase("Variant", "Dev")) {
            NotificationModule.ShowMessage(MT.Model.I18N.GetText("desc_disconnected"));
        }
    }
    #endregion

    #region Menu
    /// <summary>
    /// 녹화 시작 및 끝내기
    /// </summary>
    [DevCommand("AniGif", "AniGif 녹화"), KeyBind(KeyCode.F8)]
    private void ToggleRecord() {
        // A null module means recording is unavailable, so the command logs an error and does
        // nothing.
        if (aniGifModule == null) {
            Debug.LogError($"에디터에서만 녹화가 가능합니다.");
            return;
        }

        var uiCamera = GameObjectEx.Find<Camera>("UIRoot/Camera");
        if (uiCamera == null) {
            Debug.LogError("No camera exists.");
            return;
        }

        // F8 or the menu flips between states: a running recording is stopped and encoded,
        // otherwise a new one starts with options built below.
        var isRecording = aniGifModule.IsRecording;
        if (isRecording) {
            aniGifModule.StopRecording(MT.Model.AniGifOptions.OpenWhenCompleted);
            Debug.Log($"AniGif: Stop Recording. {aniGifModule.RecordedTime:F1}s");
        } else {
            var options = new AniGifModule.Options();

            options.Quality = MT.Model.AniGifOptions.Quality;
            options.FrameRate = MT.Model.AniGifOptions.FrameRate;
            options.Repeat = MT.Model.AniGifOptions.Repeat;
            options.LogEncodingProgress = true;

            var screenSize = GetScreenSize();
            // Relative mode treats margins as screen fractions, e.g. left and right 0.1 on a
            // 1280-wide screen give width 0.8 and Size.x 1024.
            if(MT.Model.AniGifOptions.CaptureMode == GifCaptureMode.Relative) {
                // 상대 크기에 의한 비율로 여백을 뺀 크기로 계산
                options.Area = new RectF(
                    MT.Model.AniGifOptions.MarginLeft,
                    MT.Model.AniGifOptions.MarginTop,
                    1 - MT.Model.AniGifOptions.MarginRight,
                    1 - MT.Model.AniGifOptions.MarginBottom
                    );

                var width = 1 - MT.Model.AniGifOptions.MarginLeft - MT.Model.AniGifOptions.MarginRight;
                var height = 1 - MT.Model.AniGifOptions.MarginTop - MT.Model.AniGifOptions.MarginBottom;
                options.Size.x = (int)(screenSize.x * width);
                options.Size.y = (int)(screenSize.y * height);
            } else {
                // 픽셀 크기에 의한 비율로 여백을 뺀 크기로 계산
                var minX = MT.Model.AniGifOptions.MarginLeft / Screen.width;
                var minY = MT.Model.AniGifOptions.MarginTop / Screen.height;
                var maxX = MT.Model.AniGifOptions.MarginRight / Screen.width;
                var maxY = MT.Model.AniGifOptions.MarginBottom / Screen.height;
                // Pixel margins are divided by the screen size to get the fractional area, e.g.
                // 64-pixel side margins on 1280 give 0.05 to 0.95, while Size.x becomes 1280 - 128
                // = 1152.
                options.Area = new RectF(
                    minX, minY, 1 - maxX, 1 - maxY
                    );

                options.Size.x = (int)(screenSize.x - MT.Model.AniGifOptions.MarginLeft - MT.Model.AniGifOptions.MarginRight);
                options.Size.y = (int)(screenSize.y - MT.Model.AniGifOptions.MarginTop - MT.Model.AniGifOptions.MarginBottom);
            }

            // Zero ImageWidth and ImageHeight keep the captured size; a single zero means that
            // side is derived from the other to keep the area's aspect, and two nonzero values
            // force both. The defaults (320 and 0) take the width-only branch.
            if (MT.Model.AniGifOptions.ImageWidth == 0 && MT.Model.AniGifOptions.ImageHeight == 0) {
                // 픽셀 크기는 원본시이즈로 유지
            } else if (MT.Model.AniGifOptions.ImageWidth == 0) {
                // 세로 시이즈만 지정된 경우
                options.Size.y = MT.Model.AniGifOptions.ImageHeight;
                // Number.Proportion scales the unspecified side from the captured area's on-screen
                // width and height, so the output keeps its proportions.
                options.Size.x = (int)Number.Proportion(screenSize.y * options.Area.Height, screenSize.x * options.Area.Width,
                    options.Size.y);
            } else if (MT.Model.AniGifOptions.ImageHeight == 0) {
                // 가로 시이즈만 지정된 경우
                options.Size.x = MT.Model.AniGifOptions.ImageWidth;
                options.Size.y = (int)Number.Proportion(screenSize.x * options.Area.Width, screenSize.y * options.Area.Height,
                    options.Size.x);
            } else {
                // 세로 및 가로 시이즈 모두 지정된 경우
                options.Size.x = MT.Model.AniGifOptions.ImageWidth;
                options.Size.y = MT.Model.AniGifOptions.ImageHeight;
            }

            // The UI camera found above is the capture source; the final Size is passed along with
            // the area.
            aniGifModule.StartRecording(uiCamera, options);
            Debug.Log($"AniGif: Start Recording. {options.Size.x} x {options.Size.y}");
        }
    }

    /// <summary>
    /// 슬랙 원격로그 활성화
    /// </summary>
    [DevCommand("MT", "슬랙 원격로그")]
    private void EnableSlackRemoteLog() {
        // 원격 로그가 설정되어 있는지 확인
        var output = GameSystem.Logger.FindOutput<SlackLogOutput>();
        // An existing SlackLogOutput means logging is already active, so returning here prevents
        // duplicate messages.
        if(output != null) {
            return;
        }

        var url = "https://hooks.slack.com/services/YOUR_WORKSPACE_ID/YOUR_HOOK_ID/YOUR_WEBHOOK_TOKEN";
        var channel = $"#프로젝트_mt_remotelog";
        // In the editor the device name identifies the sender; on devices the model is used
        // instead.
        var id = Application.isEditor ? SystemInfo.deviceName : SystemInfo.deviceModel;

        SlackLogOutput.Register(url, channel, id);
    }

    /// <summary>
    /// AppId 연동 상태 출력
    /// </summary>
    [DevCommand("MT", "페이스북 연동 상태 출력")]
    private void PrintFacebookAppIdStatus() {
        var message = $"FacebookAppId = {GameSystem.Config["FBAppId"]}";

        Debug.Log(message);
        NotificationModule.ShowMessage(message);
    }


    /// <summary>
    /// 서버 연결 토글
    /// </summary>
    [DevCommand("Server", "서버 연결토글")]
    private void ToggleServerConnection() {
        // Any state other than closed is treated as connected and is closed, so a repeated call
        // flips back.
        if (!serverModule.IsClosed) {
            serverModule.Close();
            Debug.Log("서버 연결 닫힘");
        } else {
            serverModule.Open();
            Debug.Log("서버 연결 열림");
        }
    }

    /// <summary>
    /// Shows both identifiers in the log and as an on-screen notice so they can be read on a
    /// device.
    /// </summary>
    [DevCommand("Server", "계정 확인")]
    private void PrintUserId() {
        var message = string.Format("UserId: {0}, Npsn: {1}",
            serverModule.UserId, toyModule.Npsn);

        Debug.Log(message);
        NotificationModule.ShowMessage(message);
    }

    /// <summary>
    /// 서버 데이터 리로드
    /// </summary>
    [DevCommand("Server", "서버데이터 리로드(!!위험!!)")]
    IEnumerator ReloadServerData() {

        // Sending without an open connection would wait for a reply that cannot come, so the
        // coroutine ends early.
        if (this.serverModule.IsOpened == false) {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        var req = new MT.Protocol.ConsoleCommandReq();
        req.CommandLine = "reloadserverdata";

        // The coroutine resumes only after the server replies; Output is read afterwards from the
        // same request object.
        yield return WaitFor.Reply(req);

        Debug.Log(req.Output);
    }

    /// <summary>
    /// 서버 유저수 확인
    /// </summary>
    [DevCommand("Server", "서버 유저수")]
    IEnumerator UserCount() {

        if (this.serverModule.IsOpened == false) {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        var req = new MT.Protocol.ConsoleCommandReq();
        req.CommandLine = "usercount";

        yield return WaitFor.Reply(req);
        Debug.Log(req.Output);
    }

    [DevCommand("Server", "CheckOfferwal")]
    IEnumerator CheckOfferwall() {
        Debug.Log("DevEnvironmentModule.CheckOfferwall(): ");

        if (this.serverModule.IsOpened == false)
        {
            Debug.LogError("서버와 연결되어 있지 않습니다.");
            yield break;
        }

        // Unlike the console commands, this request carries no command line and only its Success
        // flag is logged.
        var req = new MT.Protocol.CheckOfferwallReq();

        yield return WaitFor.Reply(req);
        Debug.Log(req.Success);
    }
    #endregion

    /// <summary>
    /// 로컬서버 감지
    /// </summary>
    /// <returns></returns>
    public static bool DetectLocalServer() {
        return false;
    }

    /// <summary>
    /// 서버 가동
    /// </summary>
    /// <returns></returns>
    public static bool LaunchLocalServer() {
        return false;
    }

    /// <summary>
    /// 화면 사이즈
    /// </summary>
    /// <returns></returns>
    private PointI GetScreenSize() {
        // Returns the full screen in pixels; recording derives both the capture size and the
        // aspect for the scaled side from it.
        return new PointI(Screen.width, Screen.height);
    }
}
