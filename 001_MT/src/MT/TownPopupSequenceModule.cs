/*
 * Runs the town's start-up popups as one coroutine chain, one after another, moving Current
 * through the Sequence values in declaration order. A TownTutorial.Begin message with Kind None
 * starts PlaySequence once Current is Tutorials. Each step may open a dialog or send a request,
 * then WaitForNextSequenceReady holds the chain until no dialog, tutorial, cutscene or runway
 * screen is active and no ForceWaitBegin is pending. Flags shared between steps (isOfferOpened,
 * isSuggestOpened, eventPopupCount) let an earlier step quieten a later one. When the chain ends,
 * the menus are shown again and Finished is dispatched.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace MT
{
    public partial class TownPopupSequenceModule : Module
    {
        /// <summary>
        /// Dispatched by ChangeSequence only when the step actually changes, carrying the new step.
        /// </summary>
        public class CurrentSequence : MessageBase
        {
            public Sequence Sequence;
        }

        /// <summary>
        /// While this is in effect, CheckWait reports true, so the chain stalls between steps until
        /// ForceWaitEnd arrives.
        /// </summary>
        public class ForceWaitBegin : MessageBase
        {
        }

        public class ForceWaitEnd : MessageBase
        {
        }

        /// <summary>
        /// Stops the running chain and sets isForceBroken, which keeps later TownTutorial.Begin
        /// messages from restarting it; nothing in this class clears that flag.
        /// </summary>
        public class ForceBreak : MessageBase
        {
        }

        /// <summary>
        /// Sent as the last action of PlaySequence, after ExecutionCount has been incremented.
        /// </summary>
        public class Finished : MessageBase
        {
        }

        /// <summary>
        /// The numeric order matters: ChangeSequence accepts only the same value or the next one,
        /// and PlaySequence walks the steps in exactly this order from Tutorials to End.
        /// </summary>
        public enum Sequence
        {
            None,
            Tutorials,
            ComebackReward,
            InfiniteHeartUse,
            Attendance,
            BuyHeart,
            FacebookSuggest,
            Evaluation,
            ButterflyCollectingEvent,
            NonstopEvent,
            TailorClassEvent,
            LimitedCostume,
            LimitedOffer,
            SpecialOffer,
            PiggyBank,
            TicketMachine,
            TodoList,
            RunwayLevel,
            End
        }

        /// <summary>
        /// Root of the custom dialogs; while it is inactive, AnyCustomDialogVisible skips its
        /// per-dialog checks and returns false.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform customDialogCanvasRt;

        [Injection]
        ToyModule toyModule;

        [Injection]
        DialogModule dialogModule;

        [Injection]
        TownModule townModule;

        [Injection]
        TimeModule timeModule;

        [Injection]
        MailModule mailModule;

        [Injection]
        SpecialOfferModule specialOfferModule;

        [Injection]
        StageProgressModule stageProgressModule;

        [Injection]
        ServerModule serverModule;

        /// <summary>
        /// Starts at None in OnRegistered and only moves forward, one step at a time, through
        /// ChangeSequence.
        /// </summary>
        public Sequence Current { get; protected set; }

        /// <summary>
        /// RunwayStage클리어 연출을 실행했는가 여부
        /// </summary>
        public static bool IsRunwayStageCleared = false;

        /// <summary>
        /// 타운 메인스테이지 데이터 로딩 완료 여부
        /// </summary>
        public static bool IsMainStageCleared = false;

        public static int ExecutionCount = 0;

        /// <summary>
        /// Handle to the running PlaySequence chore; a non-null value blocks a second start in the
        /// tutorial handler.
        /// </summary>
        [Managed]
        private Chore sequenceChore;

        private bool isForceWait = false;

        private bool isForceBroken = false;

        /// <summary>
        /// Static so the static ShowEvaluationDialog can hand its result back; EvaluationChore sets
        /// it to false before the dialog and reads it afterwards.
        /// </summary>
        private static bool tempBool = false;

        /// <summary>
        /// Raised by the butterfly and nonstop steps; TailorClassEvent reads it, e.g. after both
        /// have shown, 2 makes the tailor request UpdateOnly.
        /// </summary>
        int eventPopupCount = 0;

        /// <summary>
        /// Set when the heart purchase or the SNS suggestion step reports true; it skips the
        /// suggestion step and defers the evaluation prompt.
        /// </summary>
        bool isSuggestOpened = false;
        /// <summary>
        /// Set by the limited costume step whenever it handles its auto-popup flag, and by a
        /// successful limited or special offer; later offer steps then go out with UpdateOnly or
        /// NotOpen.
        /// </summary>
        bool isOfferOpened = false;

        public override void OnRegistered()
        {
            Current = Sequence.None;
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        private void Handler(TownTutorial.Begin msg)
        {
            // The first Begin moves None to Tutorials; later ones find Current already past it and
            // are ignored by the check below.
            if (Current == Sequence.None)
            {
                ChangeSequence(Sequence.Tutorials);
            }

            if (Current != Sequence.Tutorials || sequenceChore != null)
            {
                return;
            }

            // Any tutorial kind other than None clears the town heart purchase flag, so
            // BuyHeartAtTownStart will not buy in that session.
            if (msg.Kind != TownTutorial.Kind.None)
            {
                Heart.BuyAtTown = false;
            }

            // Only a Begin with Kind None starts the chain, and never after ForceBreak.
            if (msg.Kind == TownTutorial.Kind.None && !isForceBroken)
            {
                sequenceChore = Chore.Execute(PlaySequence);
            }
        }

        [Handler]
        private void Handler(ForceWaitBegin msg)
        {
            isForceWait = true;
        }

        [Handler]
        private void Handler(ForceWaitEnd msg)
        {
            isForceWait = false;
        }

        [Handler]
        private void Handler(ForceBreak msg)
        {
            isForceBroken = true;
            Smart.Cleanup(ref sequenceChore);
        }

        public bool IsSequenceRunning()
        {
            return sequenceChore != null && sequenceChore.IsExecuting;
        }

        /// <summary>
        /// Static lookup; if no module is registered it answers true, treating the chain as
        /// finished.
        /// </summary>
        public static bool IsSequenceEnd()
        {
            TownPopupSequenceModule module = GameSystem.FindModule<TownPopupSequenceModule>();
            if (module == null)
            {
                return true;
            }

            return module.Current == Sequence.End;
        }

        /// <summary>
        /// Rejects moving backwards or skipping ahead: with Current at Attendance, a request for
        /// FacebookSuggest fails because Attendance + 1 is less than FacebookSuggest, so it is
        /// logged and Current stays as it was. Asking for the current step is allowed and
        /// dispatches nothing.
        /// </summary>
        void ChangeSequence(Sequence sequence)
        {
            // 뛰어넘거나...
            if (sequence < Current || Current + 1 < sequence)
            {
                Debug.LogErrorFormat("Sequence Skipped Before = {0} / After = {1}", Current, sequence);
                return;
            }

            if (Current != sequence)
            {
                new CurrentSequence
                {
                    Sequence = sequence,
                }.Dispatch();
            }

            Current = sequence;
        }

        /// <summary>
        /// Each step sets its own Sequence value before doing any work, so Current always names the
        /// popup step in progress.
        /// </summary>
        private IEnumerator PlaySequence()
        {
            // Hides every town menu at once while popups run; the same Tag is used at the end to
            // restore them.
            new TownMenu.SetVisibleCall
            {
                Tag = ToString(),
                VisibleStatus = MenuType.None,
                IsInstant = true,
                ChangeEnable = true
            }.Dispatch();

            // 튜토리얼, 컷씬은 완료 직후 바로 다음 시퀀스 실행 상태에 들어가기 싫어서 0.1초를 기다림
            float startTime = Time.time;
            while (Time.time - startTime <  0.1f)
            {
                yield return WaitFor.Update();
            }
           
            // Waits until no dialog, tutorial or cutscene is still open before the first popup.
            yield return WaitForNextSequenceReady();

            // 미수령 재화 우편
            yield return ComebackReward();
            yield return WaitForNextSequenceReady();

            // 무제한 수명 체험
            yield return InfiniteHeartUse();
            yield return WaitForNextSequenceReady();

            // 출석체크 보상
            yield return CheckAttendance();
            yield return WaitForNextSequenceReady();

            // 수명 이벤트
            yield return BuyHeart();
            yield return WaitForNextSequenceReady();

            // 페이스북 권유 창
            yield return FacebookSuggest();
            yield return WaitForNextSequenceReady();

            // 평가 권유
            yield return Evaluation();
            yield return WaitForNextSequenceReady();

            // 행운의 나비 찾기
            yield return ButterflyCollectingEvent();
            yield return WaitForNextSequenceReady();

            // 넌스탑 이벤트
            yield return NonstopEvent();
            yield return WaitForNextSequenceReady();

            // 테일러 클래스 이벤트
            yield return TailorClassEvent();
            yield return WaitForNextSequenceReady();

            // 한정 코스튬
            yield return LimitedCostume();
            yield return WaitForNextSequenceReady();

            // 예외적인 특별 한정 판매 상품
            yield return LimitedOffer();
            yield return WaitForNextSequenceReady();

            // 일반 특별 판매 상품
            yield return SpecialOffer();
            yield return WaitForNextSequenceReady();

            // 정성 돼지 저금통
            yield return PiggyBank();
            yield return WaitForNextSequenceReady();

            // 행운의 상자
            yield return TicketMachine();
            yield return WaitForNextSequenceReady();

            // 퀘스트
            yield return TodoList();
            yield return WaitForNextSequenceReady();
            
            // 러너웨이에서 승리해 다음 레벨로 가라는 팝업
            yield return RunwayLevel();

            // RunwayLevel has no readiness wait after it, so End is reached as soon as that step
            // returns.
            ChangeSequence(Sequence.End);

            new TownMenu.SetVisibleCall
            {
                Tag = ToString(),
                VisibleStatus = MenuType.All,
                ChangeEnable = true
            }.Dispatch();

            // Once the menus are back, the tutorial for the stage play button is requested.
            new TownTutorial.Play
            {
                Kind = TownTutorial.Kind.StagePlayButtonReady,
            }.Dispatch();

            ExecutionCount++;

            new Finished().Dispatch();
        }

        IEnumerator InfiniteHeartUse()
        {
            ChangeSequence(Sequence.InfiniteHeartUse);

            // The trial chore ends at once, so this step only advances Current.
            yield return Chore.Execute(InfiniteHeartUseChore);
        }

        IEnumerator InfiniteHeartUseChore()
        {
            // 무제한 수명 체험: nothing in the files says what the trial shows.
            yield break;
        }

        /// <summary>
        /// Runs only while the static auto-popup flag is set; the flag is cleared and isOfferOpened
        /// set even when no dialog was shown, so later offer steps are quietened either way.
        /// </summary>
        IEnumerator LimitedCostume()
        {
            ChangeSequence(Sequence.LimitedCostume);

            if (LimitedCostumeMenu.NeedAutoPopUp == true)
            {
                LimitedCostumeMenu module = EntitySystem.Get<LimitedCostumeMenu>();
                if (module != null)
                {
                    // The dialog opens only while the costume is on sale and not all pieces are
                    // collected.
                    if (module.IsOnSale() && module.IsAllCollected() == false)
                    {
                        Dialog dialog = module.ShowEventDialog;
                        yield return dialog.WaitForClose();
                    }
                }

                LimitedCostumeMenu.NeedAutoPopUp = false;
                isOfferOpened = true;
            }
        }

        IEnumerator LimitedOffer()
        {
            ChangeSequence(Sequence.LimitedOffer);

            SpecialOfferModule.OpenLimitedOfferReq req = new SpecialOfferModule.OpenLimitedOfferReq();
            // Once an earlier offer step has set isOfferOpened, the request goes out with
            // UpdateOnly true; a successful reply then sets the flag for the steps after it.
            req.UpdateOnly = isOfferOpened;
            yield return WaitFor.Reply(req);
            if (req.Success == true)
            {
                isOfferOpened = true;
            }
        }

        IEnumerator SpecialOffer()
        {
            ChangeSequence(Sequence.SpecialOffer);

            SpecialOfferModule.OpenSpecialOfferReq req = new SpecialOfferModule.OpenSpecialOfferReq();
            req.UpdateOnly = isOfferOpened;
            yield return WaitFor.Reply(req);
            if (req.Success == true)
            {
                isOfferOpened = true;
            }
        }

        IEnumerator PiggyBank()
        {
            ChangeSequence(Sequence.PiggyBank);

            // Update is always requested; NotOpen follows isOfferOpened, and the reply does not
            // change any flag here.
            PiggyBankModule.OpenDialogReq req = new PiggyBankModule.OpenDialogReq();
            req.Update = true;
            req.NotOpen = isOfferOpened;
            yield return WaitFor.Reply(req);
        }

        IEnumerator TicketMachine()
        {
            ChangeSequence(Sequence.TicketMachine);

            // Like the costume step, the auto-popup flag is cleared after the check whether or not
            // the dialog was shown.
            if(TicketMachineModule.NeedAutoPopUp == true)
            {
                TicketMachineModule module = EntitySystem.Get<TicketMachineModule>();
                if (module != null && module.CanReceiveTicket() == true)
                {
                    var dialog = module.ShowDialog();
                    yield return dialog.WaitForClose();
                }

                TicketMachineModule.NeedAutoPopUp = false;
            }
        }

        IEnumerator TailorClassEvent()
        {
            ChangeSequence(Sequence.TailorClassEvent);

            TailorClassEventModule.OpenDialogReq req = new TailorClassEventModule.OpenDialogReq();
            // UpdateOnly becomes true when two or more event popups were counted, e.g. butterfly
            // success plus nonstop notice.
            req.UpdateOnly = 2 <= eventPopupCount;
            yield return WaitFor.Reply(req);
        }

        IEnumerator TodoList()
        {
            ChangeSequence(Sequence.TodoList);

            var storyQuest = GameSystem.FindModule<StoryQuest>();
            // Either condition opens the story dialog: the main stage data is loaded and the stage
            // number is at or below the tutorial option, or this is the first chain and an episode
            // first quest exists.
            bool isTutorialLevel = IsMainStageCleared && SyncResources.StageNumber <= TutorialOptions.AutoQuestListPopUpLevelUntil;
            bool needEpisodeFirstQuestNotice = ExecutionCount == 0 && storyQuest.HasEpisodeFirstQuest();
            if (isTutorialLevel || needEpisodeFirstQuestNotice)
            {
                TownStoryDialogV2.ShowDialog();
                // Waits for the dialog's own close message rather than a dialog handle.
                yield return WaitFor.Message<TownStoryDialogV2.DialogClosed>();
            }
        }

        IEnumerator ComebackReward()
        {
            ChangeSequence(Sequence.ComebackReward);

            ComebackRewardModule.Check req = new ComebackRewardModule.Check();
            yield return WaitFor.Reply(req);
        }

        IEnumerator RunwayLevel()
        {
            ChangeSequence(Sequence.RunwayLevel);
            // Needs both the runway clear flag and a stage number above the main stage limit; the
            // step then waits for the runway popup to report that it finished.
            if (IsRunwayStageCleared == true && SyncResources.StageNumber > stageProgressModule.MainStageNumberLimit)
            {
                new PlayRepeatStageMenu.PlayCurrentStageCall().Dispatch();
                yield return WaitFor.Message<PlayRepeatStageMenu.RunwayLevelPopupFinished>();
            }
        }

        IEnumerator CheckAttendance()
        {
            ChangeSequence(Sequence.Attendance);

            AttendanceModule.CheckAttendanceRequest req = new AttendanceModule.CheckAttendanceRequest();
            // Marks the request as coming from this chain.
            req.FromPopupSequence = true;
            yield return WaitFor.Reply(req);
        }

        IEnumerator BuyHeart()
        {
            ChangeSequence(Sequence.BuyHeart);

            // BuyHeartAtTownStart returns true only after a purchase flow ran; that blocks the SNS
            // suggestion and defers evaluation.
            var chore = ChoreReturn.Call<bool>(BuyHeartAtTownStart());
            yield return chore;
            if(chore.Value == true)
            {
                isSuggestOpened = true;
            }
        }

        IEnumerator FacebookSuggest()
        {
            ChangeSequence(Sequence.FacebookSuggest);

            // The suggestion chore runs only when no earlier suggestion was shown and the server
            // has no SNS id.
            if (isSuggestOpened == false)
            {
                if (serverModule.SnsId.IsNullOrEmpty() == true)
                {
                    var chore = ChoreReturn.Call(FacebookSuggestChore());
                    yield return chore;
                    if(chore.Value == true)
                    {
                        isSuggestOpened = true;
                    }
                }
            }
        }

        IEnumerator Evaluation()
        {
            ChangeSequence(Sequence.Evaluation);

            // The chore's result is not read here; the static tempBool and the stored reservation
            // flag carry its effects.
            var chore = ChoreReturn.Call(EvaluationChore());
            yield return chore;
        }

        IEnumerator NonstopEvent()
        {
            ChangeSequence(Sequence.NonstopEvent);

            NonstopEventDataManager dataManager = GameSystem.FindModule<NonstopEventDataManager>();
            NonstopEventModule module = GameSystem.FindModule<NonstopEventModule>();
            // The notice needs the event to be available and the current region id to differ from
            // the fixed id in the condition.
            if(module.IsEventAvailable() == true && townModule.GetCurrentRegionId() != "JustinStudio")
            {
                // At most one auto notice per day, comparing only DayOfYear of universal time with
                // the stored date; each notice counts toward eventPopupCount.
                if (timeModule.UniversalTime.DayOfYear != BasicStorage.LastAutoPopNonstopEventDate.DayOfYear)
                {
                    ++eventPopupCount;
                    yield return module.NoticeEventBegin(dataManager.CurrentSeason);
                }
            }
        }

        IEnumerator ButterflyCollectingEvent()
        {
            ChangeSequence(Sequence.ButterflyCollectingEvent);

            ButterflyCollectingEventModule.OpenDialogReq req = new ButterflyCollectingEventModule.OpenDialogReq();
            yield return WaitFor.Reply(req);
            // Only a successful reply counts as an event popup for the tailor step.
            if (req.Success == true)
            {
                ++eventPopupCount;
            }
        }

        IEnumerator<ChoreReturn<bool>> FacebookSuggestChore()
        {
            // With the test option on, every check is skipped and the dialog always opens.
            if (TownOptions.FacebookSuggestTest == false)
            {
                DateTime now = TimeModule.Now();

                // Each early exit ends the chore without a value, so the caller does not set
                // isSuggestOpened.
                if (UnityPlatform.IsForWindows || UnityPlatform.IsPlayer == false)
                {
                    yield break;
                }

                if (toyModule.IsSnsConnected(WELVIVIK.NPSnsType.NPSnsFacebook))
                {
                    yield break;
                }

                if (SyncResources.StageNumber < TownOptions.FacebookSuggestMinLevel)
                {
                    yield break;
                }

                // 최대 5번까지 띄움
                if (BasicStorage.FacebookSuggestCount >= 5)
                {
                    yield break;
                }

                // 로그인했다? => 하루에 한번 알려줌
                if ((BasicStorage.LastPlayTime.Year != now.Year || BasicStorage.LastPlayTime.DayOfYear != now.DayOfYear) ||
                    BasicStorage.LastFacebookSuggestTime.Year == now.Year && BasicStorage.LastFacebookSuggestTime.DayOfYear == now.DayOfYear)
                {
                    yield break;
                }

            }
            FacebookSuggestDialog dialog = FacebookSuggestDialog.Show();
            yield return ChoreReturn.Control(dialog.WaitForClose());
            // Reports true once the dialog has closed, whatever the user chose.
            yield return ChoreReturn.Return<bool>(true);
        }

        IEnumerator<ChoreReturn<bool>> EvaluationChore()
        {
            if (IsMainStageCleared == true)
            {
                // Prompts only on the three listed stage numbers, or when a prompt was reserved
                // earlier, and only once main stage data is loaded.
                if ((SyncResources.StageNumber == 101 || SyncResources.StageNumber == 201 || SyncResources.StageNumber == 301)
                    || BasicStorage.IsEvalutionReserved == true)
                {
                    // If a purchase or suggestion popup already showed in this chain, the prompt
                    // is reserved in storage for a later chain and false is reported.
                    if (isSuggestOpened == true)
                    {
                        BasicStorage.IsEvalutionReserved = true;
                        StorageModule.Save<BasicStorage>();
                        yield return ChoreReturn.Return<bool>(false);
                    }

                    BasicStorage.IsEvalutionReserved = false;
                    StorageModule.Save<BasicStorage>();

                    // The reason names the previous stage, e.g. stage number 201 gives
                    // StageCleared_200.
                    string reason = string.Format("StageCleared_{0}", SyncResources.StageNumber - 1);
                    tempBool = false;
                    yield return ChoreReturn.Control(ShowEvaluationDialog(reason));
                    yield return ChoreReturn.Return<bool>(tempBool);
                }
            }
        }

        public static IEnumerator ShowEvaluationDialog(string reason)
        {
            // The A/B variant follows user id parity: an even id gets type A, id 7 gets type B.
            bool isTypeA = (SyncResources.UserId % 2 == 0);
            EvaluationDialog dialog = EvaluationDialog.Show(isTypeA, DialogOptions.AutoClose);
            yield return dialog.WaitForClose();

            // Logging runs before any store page opens, and its own checks decide whether anything
            // is reported.
            SendEvaluationLog(reason, isTypeA, dialog.IsConfirmed);

            if (dialog.IsConfirmed == true)
            {
                // Set before the store page opens so EvaluationChore can return true after this
                // coroutine ends.
                tempBool = true;

                if (UnityPlatform.IsAndroid == true)
                {
                    Application.OpenURL("market://details?id=YOUR_PACKAGE_NAME");
                }
                else if (UnityPlatform.IsIOS == true)
                {
                    Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID?action=write-review");
                }
            }
        }

        public static void SendEvaluationLog(string reason, bool isTypeA, bool isConfirmed)
        {
            // An empty reason, as passed by the dev command, skips reporting and leaves
            // IsEvaluated unchanged.
            if (reason.IsNullOrEmpty() == true)
            {
                return;
            }

            // Reports at most once ever; IsEvaluated is saved before the report is sent.
            if (BasicStorage.IsEvaluated == true)
            {
                return;
            }

            var syncReportModule = GameSystem.FindModule<SyncReportModule>();
            if (syncReportModule == null)
            {
                // If the report module is missing, IsEvaluated stays false so a later prompt can
                // still report.
                return;
            }

            BasicStorage.IsEvaluated = true;
            StorageModule.Save<BasicStorage>();

            syncReportModule.ReportReviewAskEvent(isTypeA ? ABTestType.A : ABTestType.B,
                reason, isConfirmed ? ReviewAskResult.Yes : ReviewAskResult.No);
        }

        IEnumerator<ChoreReturn<bool>> BuyHeartAtTownStart()
        {
            // Buys only when the town purchase flag is still set and a single heart cannot be
            // used.
            if (Heart.BuyAtTown && Heart.CanUse(1) == false)
            {
                Action funcOnSuccess = () =>
                {
                    SoundModule.PlaySound("AddLife");
                };

                // The success callback only plays a sound; true is returned once Heart.Buy
                // finishes, whatever its result.
                yield return ChoreReturn.Control(Heart.Buy(funcOnSuccess));

                yield return ChoreReturn.Return<bool>(true);
            }
        }

        /// <summary>
        /// The do-while yields at least one frame even when nothing blocks, so consecutive popups
        /// never open in the same frame.
        /// </summary>
        IEnumerator WaitForNextSequenceReady()
        {
            // 강제로 대기해야하는 조건이 사라질때 까지 대기
            do
            {
                yield return WaitFor.Update();
            }
            while (CheckWait());
        }

        [DevCommand("MT TOWN", "Popup Stuck Debug")]
        void PopupStuckDebug()
        {
            // Logs the current step and every wait condition without changing state, for
            // diagnosing a stuck chain.
            CheckWait(true);
        }

        /// <summary>
        /// Returns true on the first condition found that should hold the chain; the checks share
        /// no state, so their order only changes which one answers first.
        /// </summary>
        bool CheckWait(bool debug = false)
        {
            TownCutscene cutscene = GameSystem.FindModule<TownCutscene>();
            var nonstopEvent = GameSystem.FindModule<NonstopEventModule>();
            var runwayCanvas = GameSystem.FindModule<RunwayCanvasController>();

            // The debug log prints all eight values in one line, in the same order as the checks
            // below.
            if (debug == true)
            {
                Debug.LogFormat("!!!!! {0} {1} {2} {3} {4} {5} {6} {7}", 
                    Current,
                    isForceWait,
                    dialogModule.AnyVisible(),
                    AnyCustomDialogVisible(),
                    TownTutorial.IsRunning(),
                    cutscene != null && cutscene.IsOnPlaying(),
                    nonstopEvent.IsEnterProcessRunning(),
                    runwayCanvas != null && runwayCanvas.IsVisible);
            }

            // 강제 대기 상태면 대기
            if (isForceWait == true)
            {
                return true;
            }

            // 표준 대화 창이 열려있다면 대기
            if (dialogModule.AnyVisible())
            {
                return true;
            }

            // 커스텀 대화 창이 열려있다면 대기
            if (AnyCustomDialogVisible())
            {
                return true;
            }

            // 튜토리얼이 진행중이면 대기
            if (TownTutorial.IsRunning())
            {
                return true;
            }

            // 컷씬 플레이중이면 대기
            if (cutscene != null && cutscene.IsOnPlaying())
            {
                return true;
            }

            // 넌스탑 이벤트 진입 셋업 중이면 대기
            if (nonstopEvent.IsEnterProcessRunning())
            {
                return true;
            }

            // 러너웨이 화면이 보이는 중이면 대기
            if(runwayCanvas != null && runwayCanvas.IsVisible)
            {
                return true;
            }

            return false;
        }

        [DevCommand("MT TOWN", "Evaluation Popup")]
        void EvaluationPopupTest()
        {
            // Passes an empty reason, so the dialog shows but SendEvaluationLog reports nothing.
            Chore.Execute(ShowEvaluationDialog, string.Empty);
        }

        [DevCommand("MT TOWN", "코스튬 뷰 보기")]
        IEnumerator DevCostumeView()
        {
            InputDialog dialog = InputDialog.Show("코스튬 뷰 보기", "PID의 일부를 입력해주세요", "확인", "취소", DialogOptions.AutoClose);
            yield return dialog.WaitForClose();

            // A cancelled or empty input ends the command.
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty() == true)
            {
                yield break;
            }

            BillingModule billingModule = GameSystem.FindModule<BillingModule>();

            string pid = null;
            // Takes the first pay item whose Id contains the input as a substring and uses its
            // ProductId.
            foreach (PayItemRow info in billingModule.PayItems)
            {
                if (info.Id.Contains(dialog.Input) == false)
                {
                    continue;
                }

                pid = info.ProductId;
                break;
            }

            // With no match, or a match with an empty ProductId, no view is shown.
            if (pid.IsNullOrEmpty() == true)
            {
                yield break;
            }

            specialOfferModule.ShowCostumeView(pid);
        }

        /// <summary>
        /// Only three specific dialogs are checked here; other windows on the canvas do not count
        /// as visible.
        /// </summary>
        private bool AnyCustomDialogVisible()
        {
            if (customDialogCanvasRt.GetActiveSelf() == false)
            {
                return false;
            }

            TownStoryDialogV2 storyDialog = GameSystem.FindModule<TownStoryDialogV2>();
            if (storyDialog != null && storyDialog.IsActive == true)
            {
                return true;
            }

            MailBoxDialog mailDialog = GameSystem.FindModule<MailBoxDialog>();
            if (mailDialog != null && mailDialog.IsActive() == true)
            {
                return true;
            }

            GameSettingDialog settingDialog = GameSystem.FindModule<GameSettingDialog>();
            if (settingDialog != null && settingDialog.IsActive() == true)
            {
                return true;
            }

            return false;
        }
    }
}
