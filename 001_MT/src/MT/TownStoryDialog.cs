/*
 * Drives the town story-quest dialog. It fills a list with the current quests from storyQuest,
 * shows episode progress and a gift box for the episode clear reward, and lets the player spend
 * stars to clear a quest. Opening runs ShowDialog, then the DialogShowRequested handler, then
 * ShowDialogImpl, which does a full list rebuild in UpdateAndOpenDialog, or takes the incremental
 * UpdateAndOpenClearedDialog path when clearedQuestId was set by ProcessClearQuest. Both paths end
 * in OpenDialog's zoom-in. The four chore fields are shared state: IsInteractable reads them to
 * ignore input while a clear, a list update or a tween is running. OpenDialog saves the canvas
 * sorting order and CloseDialogImpl restores it.
 */
using UnityEngine;
using Melvezo;
using MT.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using UIWidgets;
using MT.Model;

namespace MT
{
    /// <summary>
    /// The SceneObject, Prefab and Injection fields are never assigned in this class, yet
    /// OnRegistered already dereferences townStoryDialog and storyQuest, so they must be filled
    /// before registration.
    /// </summary>
    public class TownStoryDialog : Module
    {

        /// <summary>
        /// Delay in seconds that ProcessClearQuest passes to ShowDialog when it reopens the list
        /// after an episode is cleared.
        /// </summary>
        public const float ENTER_TOWN_SHOW_DIALOG_DELAY = .5f;

        /// <summary>
        /// canvasTr and canvas resolve to the same scene object: canvasTr is used to toggle it
        /// active, and canvas is used for its sortingOrder.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private RectTransform canvasTr;
        [SceneObject("UIRoot/CustomDialogCanvas")]
        private Canvas          canvas;

        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        /// <summary>
        /// Used only for its sorting order: OpenDialog places the dialog canvas one step below it,
        /// so a status order of 10 gives the dialog 9 and the status bar draws on top.
        /// </summary>
        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas statusCanvas;

        /// <summary>
        /// The active flag of this root is the dialog's open or closed state, read by IsActive,
        /// ShowDialogImpl and the close handlers.
        /// </summary>
        [Prefab("Town/TownStoryDialog", "UIRoot/CustomDialogCanvas", "TownStoryDialog")]
        private RectTransform townStoryDialog;
        [Prefab("Town/TownStoryDialog", ChildPath = "StoryQuestList")]
        private ListViewTownStory storyQuestList;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/EpisodeText")]
        private Text episodeText;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/ChapterNameText")]
        private Text chapterNameText;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/Progressbar")]
        private Progressbar progressbar;
        [Prefab("Town/TownStoryDialog", ChildPath = "EpisodeProgress/Progressbar/GiftBox")]
        private RectTransform giftBox;
        [Prefab("Town/TownStoryDialog", ChildPath = "Frame")]
        private GameObject frame;
        /// <summary>
        /// Hidden during the first-quest tutorial and at episode end; while it is hidden, the
        /// background tap and the back key do nothing. CloseDialogImpl turns it back on for the
        /// next open.
        /// </summary>
        [Prefab("Town/TownStoryDialog", ChildPath = "Frame/CloseStoryDialog")]
        private GameObject closeStoryDialog;

        [Injection]
        private StarStatus starStatus;
        [Injection]
        private StoryQuest storyQuest;
        [Injection]
        private AdModule adModule;

        [Injection]
        private TownPopupSequenceModule townPopupSequenceModule;

        /// <summary>
        /// DialogShowRequested is dispatched, possibly delayed, by ShowDialog; DialogClosed is sent
        /// as the last step of every CloseDialogImpl.
        /// </summary>
        public class DialogShowRequested : MessageBase { }
        public class DialogClosed : MessageBase { }

        /// <summary>
        /// A single instance that is reused for every close notification.
        /// </summary>
        private DialogClosed closedMsg = new DialogClosed();

        //===============================================
        // Memeber variables for signal
        //===============================================
        private string clearedQuestId;

        //===============================================
        // Memeber variables for snapshot
        //===============================================
        private int originalSortingOrder;


        /// <summary>
        /// Items shown in the reward bubble; UpdateGiftBox sets it to null when there is no clear
        /// reward, which makes Handler_GiftBox return early.
        /// </summary>
        private List<ServerItem> clearReward;

        //===============================================
        // Memeber variables for management
        //===============================================
        [Managed]
        private Chore      dialogTweenChore;
        /// <summary>
        /// Holds ProcessClearQuest while it runs, so IsInteractable can block input for the whole
        /// clear sequence.
        /// </summary>
        [Managed]
        private Chore      clearQuestChore;
        /// <summary>
        /// Holds the update-and-open routine started by ShowDialogImpl.
        /// </summary>
        [Managed]
        private Chore      updateListChore;
        /// <summary>
        /// Holds the progress bar fill; CloseDialogImpl cleans it up first so the animation cannot
        /// outlive the dialog.
        /// </summary>
        [Managed]
        private Chore      progressChore;

        /// <summary>
        /// Starts hidden, and sets the bar from the stored progress so GetProgressBarValue is
        /// meaningful before the first open.
        /// </summary>
        public override void OnRegistered()
        {
            townStoryDialog.SetActive(false);
            SetProgressBar(storyQuest.GetEpisodeProgress());
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/CloseStoryDialog", ChoreScheme.SingleManaged)]
        IEnumerator Handler_CloseStoryDialog(InputAssistant.Clicked msg)
        {
            if (!IsInteractable())
            {
                yield break;
            }

            SoundModule.PlaySound("ButtonClick");

            yield return CloseDialogImpl();
        }

        /// <summary>
        /// Unlike the close button, a background tap plays no click sound, and it is ignored unless
        /// the dialog is open, its close button is visible and no chore is busy.
        /// </summary>
        [Handler("CustomDialogCanvas/Background", ChoreScheme.SingleManaged)]
        IEnumerator Handler_Background(InputAssistant.PointerClicked msg)
        {
            if (!townStoryDialog.GetActiveSelf())
            {
                yield break;
            }

            if (!closeStoryDialog.transform.GetActiveSelf())
            {
                yield break;
            }

            if (!IsInteractable())
            {
                yield break;
            }

            yield return CloseDialogImpl();
        }

        /// <summary>
        /// Back key: same guards as the background tap, then a close that restores both the
        /// character and the town menu.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(BackKeyModule.CloseCostumDialogCall call)
        {
            if (!townStoryDialog.GetActiveSelf())
            {
                yield break;
            }

            if (!closeStoryDialog.transform.GetActiveSelf())
            {
                yield break;
            }

            if (!IsInteractable())
            {
                yield break;
            }

            yield return CloseDialogImpl(showCharacter: true);
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(DialogShowRequested msg)
        {
            // Re-enables all town menu entries under this tag; ShowDialog set them to None before
            // the delayed dispatch, so menu input stays off until the dialog actually opens.
            new TownMenu.SetEnableCall { Tag = "TownStoryDialog", EnableStatus = MenuType.All }.Dispatch();
            yield return ShowDialogImpl();
        }

        [Handler("CustomDialogCanvas/TownStoryDialog/StartStoryQuest", ChoreScheme.SingleManaged)]
        IEnumerator Handler_StartStoryQuest(InputAssistant.Clicked msg)
        {
            if (!IsInteractable())
            {
                yield break;
            }

            // 첫 퀘스트 시작 버튼을 클릭하면 튜토리얼 종료
            new TownTutorial.Done().Dispatch();
            RemoveTutorialArrow();

            // The row is found from the clicked button's parent, and the cost is read back from
            // the row's displayed StarCost text.
            var component = msg.GameObject.GetComponentInParent<ListViewTownStoryComponent>();
            int cost = component.StarCost.text.ToInt(0);
            // With 5 stars, a cost of 3 starts the clear; a cost of 6 shows the not-enough-stars
            // popup instead.
            if (cost <= SyncResources.Star)
            {
                // Stored in clearQuestChore so that IsInteractable refuses every other button
                // until the whole sequence, including the follow-up dialogs, has finished.
                clearQuestChore = Chore.Execute(ProcessClearQuest(component));
                yield return clearQuestChore;
            }
            else
            {
                // 팝업으로 별 부족을 알림.
                var dialog = CharacterReplacePrefabDialog.Show(
                        I18N.GetText("dialog_noStarTitle"),
                        I18N.GetText("dialog_noStarDesc"),
                        I18N.GetText("btn_startNow"),
                        "UI/NeedStarDialog",
                        "ContentImage",
                        DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside
                );

                yield return DialogEx.WaitForClose(dialog);

                // Confirming closes this dialog first and only then asks to play the current
                // stage.
                if (dialog.IsConfirmed)
                {
                    yield return CloseDialogImpl();
                    new PlayStageMenu.PlayCurrentStageCall().Dispatch();
                }
            }
        }

        /// <summary>
        /// Only starts the ad; the list is changed in the WatchFinished handler below.
        /// </summary>
        [Handler("CustomDialogCanvas/TownStoryDialog/WatchButton")]
        void Handler_WatchButton(InputAssistant.Clicked msg)
        {
            if (adModule.IsAvailable(AdKind.TodoList))
            {
                adModule.Show(AdKind.TodoList);
            }
        }

        [Handler]
        IEnumerator Handler(AdModule.WatchFinished msg)
        {
            if (msg.AdKind == AdKind.TodoList)
            {
                if (!adModule.IsAvailable(AdKind.TodoList))
                {
                    int index =
                        storyQuestList.DataSource.FindIndex(description => description.IsAdItem);

                    yield return storyQuestList.RemoveItemWithAnimation(index);
                }
            }
        } 

        /// <summary>
        /// Fires on pointer down, and opens the bubble only if the dialog accepts input, the box is
        /// visible and there are reward items to show.
        /// </summary>
        [Handler("CustomDialogCanvas/TownStoryDialog/GiftBox")]
        void Handler_GiftBox(InputAssistant.PointerDown msg)
        {
            if (!IsInteractable())
			{
				return;
			}

            if (!giftBox.GetActiveSelf())
            {
                return;
            }

            if (clearReward == null || clearReward.Count == 0)
            {
                return;
            }

            SoundModule.PlaySound("ButtonClick");
            // The bubble is placed just above and to the right of the box, offset by (0.015, 0.1)
            // from its world position.
            RewardBubble.Show(new RewardBubble.Option { RewardItems = clearReward ,Style = RewardBubble.Style.Upper,TipDir = RewardBubble.TipDir.Left,Position =  giftBox.position + new Vector3(0.015f, 0.1f),Scale = 1f });
        }

        /// <summary>
        /// Disables every town menu entry at once, then dispatches the open request after `delayed`
        /// seconds; the handler enables them again when it runs.
        /// </summary>
        public static void ShowDialog(float delayed = 0f)
        {
            new TownMenu.SetEnableCall { Tag = "TownStoryDialog", EnableStatus = MenuType.None }.Dispatch();
            new DialogShowRequested().DelayedDispatch(delayed, null);
        }

        public bool IsActive()
        {
            return townStoryDialog.GetActiveSelf();
        }

        /// <summary>
        /// Returns the value most recently set or animated on the bar; SetProgressBar caps it at
        /// 100.
        /// </summary>
        public int GetProgressBarValue()
        {
            return progressbar.Value;
        }

        /// <summary>
        /// A chore that is null or has finished does not block; any one of the three running is
        /// enough to refuse input.
        /// </summary>
        private bool IsInteractable()
        {
            //	퀘스트 클리어 처리 도중 버튼 입력이 들어오지 않게 막는다.
            //	이로 인해 connection이 중복 생성되는 오류가 발생했었다.
            //	(ClearMissionHandler와 TownQuestManager.ClearMissionHandler에서 각각 connection을 생성)
            //	퀘스트 클리어 처리 로직을 재구성하려면 시간이 너무 많이 걸리므로
            //	입력을 막는 예외처리로 충돌을 방지한다.
            if (clearQuestChore != null && clearQuestChore.IsExecuting)
            {
                return false;
            }

            //	이하 위 주석 참조.
            if (updateListChore != null && updateListChore.IsExecuting)
            {
                return false;
            }

            //	다이얼로그 등장/퇴장 트위닝 중에는 입력을 막아서
            //	클릭 이펙트가 남아서 위치가 내려가는 버그를 방지한다.
            if (dialogTweenChore != null && dialogTweenChore.IsExecuting)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing if the dialog is already open, so a repeated request never rebuilds a
        /// visible list.
        /// </summary>
        private IEnumerator ShowDialogImpl(bool isEndEpisode = false)
        {
            if (!townStoryDialog.GetActiveSelf())
            {
                // Loads the ad before the update routines check whether the ad row should be
                // shown.
                adModule.Load(AdKind.TodoList);

                new TownMenu.SetVisibleCall { Tag = this.ToString(), VisibleStatus = MenuType.None }.Dispatch();
                TownCanvasController.SetBlockStatus(true);

                // Ad rows are dropped up front, so the cleared path, which keeps the existing
                // rows, gets a fresh ad row from AddItems instead of an old one.
                storyQuestList.DataSource.RemoveAll(description => description.IsAdItem);
                new CharacterViewModule.SetCharacterVisibleCall { Status = false, Delay = 0.1f }.Dispatch();

                // An empty clearedQuestId means a full rebuild; a set one means a quest was just
                // cleared, so the rows are kept and updated with animation.
                updateListChore = Chore.Execute(string.IsNullOrEmpty(clearedQuestId) ? UpdateAndOpenDialog() : UpdateAndOpenClearedDialog(isEndEpisode));
                yield return updateListChore;

                // The new-quest mark is turned off only after the update-and-open routine has
                // finished.
                new StoryQuestMenu.SetNewMarkStatusCall { IsActive = false }.Dispatch();
            }
        }

        /// <summary>
        /// Order matters: the progress chore is stopped, the zoom-out plays, and only then are the
        /// close button, dialog and canvas reset, the town canvas unblocked, the sorting order
        /// restored and DialogClosed sent. Callers pass showTownMenu false when menus are restored
        /// later by their own code.
        /// </summary>
        private IEnumerator CloseDialogImpl(bool showTownMenu = true, bool showCharacter = true)
        {
            Smart.Cleanup(ref progressChore);

            SoundModule.PlaySound("PopupClose", 1f, 0.2f);

            if (showCharacter)
            {
                new CharacterViewModule.SetCharacterVisibleCall { Status = true }.Dispatch();
            }

            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomOut(townStoryDialog, backgroundCg, true));
            yield return dialogTweenChore;

            closeStoryDialog.SetActive(true);
            townStoryDialog.SetActive(false);
            canvasTr.SetActive(false);

            if (showTownMenu)
            {
                new TownMenu.SetVisibleCall { Tag = this.ToString(), VisibleStatus = MenuType.All }.Dispatch();
            }
            TownCanvasController.SetBlockStatus(false);

            canvas.sortingOrder = originalSortingOrder;

            closedMsg.Dispatch();
        }

        private IEnumerator UpdateAndOpenDialog()
        {
            // A full rebuild: the texts, bar and gift box are refreshed, then every current quest
            // becomes a row, replacing the old list.
            storyQuest.UpdateQuest();

            TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
            TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));
                
            SetProgressBar(storyQuest.GetEpisodeProgress());
            UpdateGiftBox();

            storyQuestList.DataSource.Clear();
            foreach(var pair in storyQuest.CurrentQuests)
            {
                var quest = pair.Value;

                var description = new ListViewTownStoryDescription
                {
                    QuestId             = quest.Id,
                    MissionId           = quest.MissionId,
                    Icon                = Resources.Load<Sprite>("UI/Icons/" + quest.Icon),
                    Name                = quest.Desc,
                    StarCost            = quest.Cost,
                    ChainedQuestCount   = storyQuest.GetTotalCountOfChainedQuests(quest.MissionId),
                    ChainedQuestProgress = storyQuest.GetOrderOfChainedQuests(quest.Id, quest.MissionId)
                };

                storyQuestList.DataSource.Add(description);
            }

            // The ad row, when available, is always appended after the quest rows.
            if (adModule.IsAvailable(AdKind.TodoList))
            {
                storyQuestList.DataSource.Add(new ListViewTownStoryDescription {IsAdItem = true});
            }

            yield return OpenDialog();
        }

        /// <summary>
        /// The list is not rebuilt here; only the texts, bar and gift box are refreshed before
        /// opening, and rows change afterwards through AddItems.
        /// </summary>
        private IEnumerator UpdateAndOpenClearedDialog(bool isEndEpisode)
        {
            storyQuest.UpdateQuest();

            TextExForLocalize.SetText(chapterNameText, storyQuest.GetChapterText());
            TextExForLocalize.SetText(episodeText, storyQuest.GetEpisodeText(I18N.GetText("dialog_day")));

            int progress = storyQuest.GetEpisodeProgress();
            // The bar jumps only when progress did not grow; otherwise it keeps its old value so
            // the fill can animate after the zoom-in. For example, shown 40 and new 60 stays at
            // 40, then animates to 60.
            if (progress <= progressbar.Value)
            {
                SetProgressBar(storyQuest.GetEpisodeProgress());
            }

            UpdateGiftBox();
            yield return OpenDialog(isEndEpisode);

            if (progressbar.Value < progress)
            {
                // At episode end the target is the bar's Max rather than the new progress, so the
                // bar fills completely.
                progressChore = Chore.Execute(PlayProgressAnimation(isEndEpisode ? progressbar.Max : progress));
            }

            // Episode end: waits for the fill and one more frame, then closes without the town
            // menu, so ProcessClearQuest can go on to the episode clear dialog.
            if (isEndEpisode)
			{
				yield return progressChore;
				yield return WaitFor.Update();

                yield return CloseDialogImpl(showTownMenu: false, showCharacter: true);
			}
			else
			{
                // If the cleared quest is not the last one in its chain, the next quest's id is
                // fetched so AddItems can reuse the cleared row for it. For example, order 1 of 3
                // fetches the next id, while order 3 of 3 leaves it null.
                StoryQuestDB.QuestData clearedQuestData = StoryQuestDB.DictionaryData[clearedQuestId];
                int chainedQuestCount   = storyQuest.GetTotalCountOfChainedQuests(clearedQuestData.MissionId);
                int chainedQuestProgress = storyQuest.GetOrderOfChainedQuests(clearedQuestData.Id, clearedQuestData.MissionId);

                string nextQuestId = null;
                if (chainedQuestProgress < chainedQuestCount)
                {
                    nextQuestId = storyQuest.GetNextQuestId(clearedQuestData.Id, clearedQuestData.MissionId);
                }

                yield return AddItems(nextQuestId);
            }

            // Reset so that the next ShowDialogImpl takes the full-rebuild path.
            clearedQuestId = null;
        }

        private IEnumerator OpenDialog(bool hideCloseButton = false)
        {
            originalSortingOrder = canvas.sortingOrder;
            // Saved here and restored by CloseDialogImpl.
            canvas.sortingOrder = statusCanvas.sortingOrder - 1;

            SoundModule.PlaySound("PopupOpen");
            canvasTr.SetActive(true);
            // The scale is zeroed before activation, so the zoom-in starts from nothing.
            townStoryDialog.localScale = Vector3.zero;
            townStoryDialog.SetActive(true);
            frame.SetActive(true);
            // The close button is hidden at episode end (hideCloseButton) and during the
            // FirstQuestSelect tutorial step.
            closeStoryDialog.SetActive(!hideCloseButton && TownTutorial.GetCurrentKind() != TownTutorial.Kind.FirstQuestSelect);

            // 다이얼로그가 열릴 때마다 화살표부터 제거
            RemoveTutorialArrow();

            dialogTweenChore = Chore.Execute(DialogAnimation.ZoomIn(townStoryDialog, backgroundCg, true));
            yield return dialogTweenChore;

            // 튜토리얼 : 퀘스트 목록이 처음 나타난 상태에서 시작하기 화살표를 보여줌
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.FirstQuestSelect)
            {
                // Added only after the tween, because AddTutorialArrow takes its position from the
                // first row's final layout.
                AddTutorialArrow();
            }
        }

        /// <summary>
        /// Chained quests (count above 1) first get a check mark, and the row stays until the last
        /// link is done. For example, progress 1 of 3 only draws the check, while a single quest is
        /// removed right away with the completion sound.
        /// </summary>
        private IEnumerator ClearItem(ListViewTownStoryComponent component)
        {
            if (1 < component.ChainedQuestCount)
            {
                yield return storyQuestList.DrawCheckWithAinmation(component.Index);

                if (component.ChainedQuestProgress < component.ChainedQuestCount)
                {
                    yield break;
                }
            }

            SoundModule.PlaySound("QuestComplete");
            yield return storyQuestList.RemoveItemWithAnimation(component.Index);
        }

        /// <summary>
        /// Each newly unlockable quest becomes a row. The one matching nextQuestId is written into
        /// the visible row that still shows clearedQuestId instead of being appended. The rest,
        /// plus an ad row if available, animate in together, and nothing animates when there are
        /// none.
        /// </summary>
        private IEnumerator AddItems(string nextQuestId = null)
        {
            List<ListViewTownStoryDescription> descriptions = new List<ListViewTownStoryDescription>();

            foreach (var quest in storyQuest.NewUnlockableQuests)
            {
                var description = new ListViewTownStoryDescription
                {
                    QuestId             = quest.Id,
                    MissionId           = quest.MissionId,
                    Icon                = Resources.Load<Sprite>("UI/Icons/" + quest.Icon),
                    Name                = quest.Desc,
                    StarCost            = quest.Cost,
                    ChainedQuestCount   = storyQuest.GetTotalCountOfChainedQuests(quest.MissionId),
                    ChainedQuestProgress = storyQuest.GetOrderOfChainedQuests(quest.Id, quest.MissionId)
                };

                if (nextQuestId != null && quest.Id == nextQuestId)
                {
                    var components = storyQuestList.GetVisibleComponents();
                    var component = components.Find(x => x.QuestId == clearedQuestId);

                    if (component != null) 
                    {
                        component.SetData(description);
                    }
                }
                else
                {
                    descriptions.Add(description);
                }
            }

            if (adModule.IsAvailable(AdKind.TodoList))
            {
                descriptions.Add(new ListViewTownStoryDescription {IsAdItem = true});
            }

            if (0 < descriptions.Count)
            {
                yield return storyQuestList.AddItemWithAnimation(descriptions);
            }
        }

        private IEnumerator ProcessClearQuest(ListViewTownStoryComponent component)
        {
            var starButton      = component.StartButton.gameObject.FindChild("Image");
            int questStarCost   = component.StarCost.text.ToInt(0);
            // Passes the balance after the spend, so 5 stars with a cost of 3 gives 2.
            starStatus.SetTrackMode(false, SyncResources.Star - questStarCost);

            yield return starStatus.FlyToTarget(starButton.transform.RectTransform(), questStarCost);
            yield return PlayBounceAnimation(component.StartButton.RectTransform());

            // Set before the row animation and kept until UpdateAndOpenClearedDialog resets it;
            // this is how the next ShowDialogImpl knows a quest was just cleared.
            clearedQuestId = component.QuestId;
            yield return ClearItem(component);
            // Closes without the town menu or character; both are restored near the end of this
            // routine.
            yield return CloseDialogImpl(showTownMenu: false, showCharacter: false);

            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();

            // The chapter and episode start checks below run only after ClearQuest has finished.
            yield return  storyQuest.ClearQuest(clearedQuestId, questStarCost);

            if (storyQuest.IsChapterFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowChapterStartDialog();
            }

            if (storyQuest.IsEpisodeFirstQuestCleared(clearedQuestId))
            {
                yield return storyQuest.ShowEpisodeStartDialog();
                SetProgressBar(storyQuest.GetEpisodeProgress());
            }

            // 에피소드 클리어 체크
            bool isEpsodeCleared = storyQuest.IsCurrentEpisodeCleared();
            // Both clear flags are read once here and drive every later branch.
            bool isChapterCleared = storyQuest.IsCurrentChapterCleared();
            if (isEpsodeCleared)
            {
                int chapter = storyQuest.CurrentChapterNumber;
                int episode = storyQuest.CurrentEpisodeNumber;
                var clearReward = storyQuest.GetClearReward(chapter, episode);

                // Reopens in end-of-episode mode, where the bar fills to Max and the dialog closes
                // itself, before the episode clear dialog is shown.
                yield return ShowDialogImpl(isEndEpisode: true);
                yield return storyQuest.ShowEpisodeClearDialog(clearReward);

                if (isChapterCleared)
                {
                    yield return storyQuest.ShowChapterClearDialog(chapter);
                }

                if (TransitionManager.OnTransition)
                {
                    TransitionManager.TransitionOff();
                }
            }

            if (isChapterCleared)
            {
                // On a chapter clear, waits 0.3 seconds and then shows the evaluation dialog keyed
                // by the current chapter number, for example StoryCleared_2.
                yield return WaitFor.GameSeconds(0.3f);
                yield return TownPopupSequenceModule.ShowEvaluationDialog($"StoryCleared_{storyQuest.CurrentChapterNumber}");
            }

            // 전체 퀘스트 지도 모두 깼으면 모든 딜레이 후 새로운 퀘스트 남은 지도 해금여부 체크
            yield return storyQuest.UpdateUnlockableQuest();

            // 캐릭터 처리
            new CharacterViewModule.SetCharacterVisibleCall { Status = true, Immediately = true }.Dispatch();

            // TownMenu 표시
            if (!isEpsodeCleared)
            {
                // Only when no episode ended; otherwise the town menu comes back through the
                // delayed ShowDialog below and the later close.
                new TownMenu.SetVisibleCall { Tag = this.ToString(), VisibleStatus = MenuType.All }.Dispatch();
            }

            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();

            // 열려 있으면 목록 다시 그린다
            if (isEpsodeCleared)
            {
                ShowDialog(delayed: ENTER_TOWN_SHOW_DIALOG_DELAY);
            }
        }

        /// <summary>
        /// Caps the value and swaps the fill textures when both children exist: 120 becomes 100 and
        /// shows the full texture, while 70 shows the normal one. It then tells StoryQuestMenu to
        /// update.
        /// </summary>
        private void SetProgressBar(int targetValue)
        {
            // 가끔 100을 넘기는 표현을 방지 
            targetValue = Math.Min(targetValue, 100);

            // 텍스트 써주기
            progressbar.Value = targetValue;

            Transform fullFillImage = progressbar.transform.FindChildByExactPath("DeterminateBar/Mask/Fullbar/TextureNormal");
            Transform fillAll       = progressbar.transform.FindChildByExactPath("DeterminateBar/Mask/Fullbar/TextureFull");

            if (fullFillImage != null && fillAll != null)
            {
                fullFillImage.SetActive(targetValue != 100);
                fillAll.SetActive(targetValue == 100);
            }

            new StoryQuestMenu.UpdateCall().Dispatch();
        }

        /// <summary>
        /// Restarts the loop sound every frame it has stopped while the bar animates, plays the end
        /// sound, and finally snaps the bar through SetProgressBar so the cap and texture swap
        /// apply.
        /// </summary>
        private IEnumerator PlayProgressAnimation(int targetValue)
        {
            progressbar.Animate(targetValue);

            while (progressbar.IsAnimationRun == true)
            {
                if (!SoundModule.IsPlaying("QuestProgress"))
                {
                    SoundModule.PlaySound("QuestProgress");
                }
                yield return WaitFor.Update();
            }

            SoundModule.PlaySound("QuestProgressEnd");
            SetProgressBar(targetValue);
        }

        /// <summary>
        /// The Animator is switched off for the tween so it does not fight the scale changes. The
        /// button grows to 1.2 times its size in 0.175 seconds and returns in another 0.175, for
        /// example 1 to 1.2 and back to 1.
        /// </summary>
        private IEnumerator PlayBounceAnimation(RectTransform tr)
        {
            Animator animator = tr.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = false;
            }
            var originalScale = tr.localScale;

            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                Tr = tr,
                ScaleFrom = originalScale,
                ScaleTo = originalScale * 1.2f,
                Duration = 0.175f
            });

            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                Tr = tr,
                ScaleFrom = tr.localScale,
                ScaleTo = originalScale,
                Duration = 0.175f
            });

            if (animator != null)
            {
                animator.enabled = true;
            }
        }

        private void UpdateGiftBox()
        {            
            int chapter = storyQuest.CurrentChapterNumber;
            int episode = storyQuest.CurrentEpisodeNumber;
            
            // At 100 percent, the reward shown is the one for the chapter and episode returned by
            // GetPrevChapterAndEpisode.
            if (storyQuest.GetEpisodeProgress() == 100)
            {
                storyQuest.GetPrevChapterAndEpisode(out chapter, out episode);
            }

            ClearRewardDB.RewardData clearRewardData = storyQuest.GetClearReward(chapter, episode);

            // 클리어 보상이 없으면 기프트 박스 자체를 없앰.
            if (string.IsNullOrEmpty(clearRewardData.Id) || clearRewardData.Item == null || clearRewardData.Item.Count == 0)
            {
                giftBox.SetActive(false);
                clearReward = null;
            }
            else
            {
                giftBox.SetActive(true);
                clearReward = ClearRewardDB.ConvertToServerItems(clearRewardData);
            }
        }

        private void RemoveTutorialArrow()
        {
            // Removes the child named Arrow; called on every open and on a quest start click.
            townStoryDialog.gameObject.RemoveChild("Arrow");
        }

        private void AddTutorialArrow()
        {
            // The arrow is added only if a first row exists, and is placed on it at 0.7 scale,
            // rotated 180 degrees.
            if (storyQuestList.GetItemComponent(0))
            {
                Vector3 nextTargetPosition = storyQuestList.GetItemComponent(0).transform.position;

                // 프리팹 생성
                GameObject arrow = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/StageTutorialCanvas", "Arrow");
                townStoryDialog.gameObject.AttachChild(arrow);

                // 위치 잡기
                arrow.transform.position = nextTargetPosition;
                arrow.transform.localScale = Vector3.one * 0.7f;

                // 클리어 버튼 보다 살짝 오른쪽 아래로 위치시킨다
                float imgWidth = arrow.FindChildByName("Image").transform.RectTransform().rect.width * 0.7f;

                // 화살표 회전
                arrow.transform.Rotate(Vector3.forward, 180f);

                Rect itemRect = storyQuestList.GetItemComponent(0).RectTransform().rect;
                // Offset right by half the row width plus half the scaled image width, and down by
                // half the row height. For a 400 by 100 row and a 100-wide image, imgWidth is 70
                // and the offset is (235, -50).
                arrow.transform.RectTransform().anchoredPosition +=
                    new Vector2(itemRect.width * 0.5f + imgWidth * 0.5f, -itemRect.height * 0.5f);

                // 화살표 보여주기
                arrow.SetActive(true);
            }
        }
    }
}
