/*
 * Shows a full-screen chapter-clear screen on the custom dialog canvas whenever a
 * DialogShowRequested message arrives; the static Show only dispatches that message. ShowImpl
 * activates the canvas and hides its background, spawns the pooled dialog, writes the chapter
 * title and today's date, builds the chapter's ending scene with its characters, and stores the
 * clear record. It then waits the curtain time and dispatches DialogOpened. The cancel button
 * dispatches DialogCanceled, then CloseImpl waits, tears everything down, restores the background
 * and dispatches DialogClosed. The characters dictionary is shared by ending setup, the save step
 * and cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Melvezo;

using UnityEngine.Events;
using MT.Common;
using MT.Model;


namespace MT
{
    public class ChapterClearDialog : Module
    {
        //////////////////////////////////////////////////////////////////////////
        // scene objects.
        [SceneObject("UIRoot/CustomDialogCanvas")]
        RectTransform canvasTr;

        /// <summary>
        /// Same canvas object as canvasTr. It parents the spawned dialog and supplies the
        /// sortingOrder used to layer the ending scene.
        /// </summary>
        [SceneObject("UIRoot/CustomDialogCanvas")]
        Canvas canvas;

        [SceneObject("UIRoot/CustomDialogCanvas/Background")]
        RectTransform bgTr;

        //////////////////////////////////////////////////////////////////////////
        // data objects

        private const string DIALOG_PREFAB_PATH = "UI/ChapterClearDialog";
        private const string ENDING_PREFAB_PATH = "UI/Story";
        /// <summary>
        /// Non-null only between SetupDialog and CleanupDialog. The null check in CleanupDialog
        /// lets cleanup run repeatedly.
        /// </summary>
        RectTransform dialogTr;
        ChapterRow chapterData;

        RectTransform endingSceneTr;
        RectTransform screenshotButtonTr;
        RectTransform cancelButtonTr;

        //////////////////////////////////////////////////////////////////////////

        public class DialogShowRequested : MessageBase
        {
            /// <summary>
            /// Key into GameDB.ChapterTable, also used as the key of the saved clear record.
            /// </summary>
            public string ChapterId;
        }

        public class DialogOpened : MessageBase
        {
        }

        public class DialogClosed : MessageBase
        {
        }

        public class DialogCanceled : MessageBase
        {
        }
        //////////////////////////////////////////////////////////////////////////

        #region Clear Resource
        Dictionary<string, CompositeSpineCharacter> characters = new Dictionary<string, CompositeSpineCharacter>();
        #endregion

        /// <summary>
        /// Tears down any open dialog when the module is unregistered.
        /// </summary>
        public override void OnUnregistering()
        {
            CleanupDialog();
        }
        //////////////////////////////////////////////////////////////////////////

        #region Public Methods
        [Handler("./ScreenshotButton", ChoreScheme.Single)]
        IEnumerator Handler_Screenshot(InputAssistant.Clicked msg)
        {
            yield return TakeScreenshot();
        }

        [Handler("./CancelButton", ChoreScheme.Single)]
        IEnumerator Handler_Cancel(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");

            // DialogCanceled is dispatched before the close delay, so listeners receive it ahead
            // of DialogClosed.
            new DialogCanceled().Dispatch();

            yield return CloseImpl();
        }

        /// <summary>
        /// SingleManaged chore scheme.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(DialogShowRequested msg)
        {
            yield return ShowImpl(msg.ChapterId);
        }

        [Handler(Local = true)]
        void Handler_Clicked(InputAssistant.Clicked msg)
        {
            // Plays a UI haptic for each locally delivered click, alongside the button handlers.
            HapticModule.TriggerHaptic(HapticType.UI, 0f);
        }

        /// <summary>
        /// Dispatches a message instead of calling ShowImpl directly, so the show runs as this
        /// module's managed chore.
        /// </summary>
        public static void Show(string chapterId)
        {
            new DialogShowRequested
            {
                ChapterId = chapterId,
            }.Dispatch();
        }
        #endregion

        #region Private Methods
        private void SetupDialog(string chapterId)
        {
            // Cleaning up first means a repeated show replaces any leftover dialog, ending scene
            // and characters.
            CleanupDialog();

            dialogTr = PrefabPool.Spawn(DIALOG_PREFAB_PATH, canvas.transform).GetComponent<RectTransform>();
            dialogTr.SetActive(true);

            // Registering the spawned dialog lets the "./ScreenshotButton" and "./CancelButton"
            // handlers resolve against it. CleanupDialog unregisters it before despawning.
            DispatcherNodeComponent.Register(dialogTr, this);

            chapterData = GameDB.ChapterTable[chapterId];

            screenshotButtonTr = dialogTr.FindChildByPath<RectTransform>("ScreenshotButton");
            cancelButtonTr = dialogTr.FindChildByPath<RectTransform>("CancelButton");

            var title = dialogTr.FindChildByPath<Text>("Frame/ChapterName");
            // Example: ChapterNum 3 with a translated title "Dawn" gives "3 Dawn".
            title.SetText(string.Format("{0} {1}", chapterData.ChapterNum, I18N.GetText(chapterData.Title)));

            // The date is taken once, so the displayed date and the saved clear time come from the
            // same value.
            var date = DateTime.Now.ToClockTime();
            var dateText = dialogTr.FindChildByPath<Text>("Frame/Date");
            dateText.SetText(date.ToString("yyyy-MM-dd"));

            // The ending must be built before saving, because SaveChapterClearInfo iterates the
            // characters it fills.
            SetupEndingPrefab();
            SaveChapterClearInfo(chapterId, date);
        }

        private void CleanupDialog()
        {
            CleanupEndingPrefab();

            if (dialogTr != null)
            {
                dialogTr.SetActive(false);
                // Scale is reset before despawning so the pooled instance comes back at unit
                // scale.
                dialogTr.localScale = Vector3.one;
                DispatcherNodeComponent.Unregister(dialogTr, this);
                PrefabPool.Despawn(dialogTr);
                dialogTr = null;
            }

            chapterData = null;

            screenshotButtonTr = null;
            cancelButtonTr = null;
        }

        private IEnumerator ShowImpl(string chapterId)
        {
            // The background stays hidden for the whole time the dialog is open and is reactivated
            // in CloseImpl.
            canvasTr.SetActive(true);
            bgTr.SetActive(false);

            SetupDialog(chapterId);

            yield return WaitFor.GameSeconds(TransitionOptions.FocusCurtainTime);

            SoundModule.PlaySound("StoryComplete_jingle");

            new DialogOpened().Dispatch();
        }

        private IEnumerator CloseImpl()
        {
            // Close waits 0.2 game seconds longer than the curtain time before tearing down.
            yield return WaitFor.GameSeconds(TransitionOptions.FocusCurtainTime + 0.2f);

            CleanupDialog();

            bgTr.SetActive(true);
            canvasTr.SetActive(false);

            new DialogClosed().Dispatch();
        }

        /// <summary>
        /// Requires SetupDialog to have run, since it uses the cached button transforms.
        /// </summary>
        private void SetUIVisibleStatus(bool status)
        {
            screenshotButtonTr.SetActive(status);
            cancelButtonTr.SetActive(status);
        }

        private void SetupEndingPrefab()
        {
            CleanupEndingPrefab();

            // Loads "UI/Story/" + the chapter's EndingPrefab and instantiates it under the dialog.
            var prefab = Resources.Load(ENDING_PREFAB_PATH + "/" + chapterData.EndingPrefab);
            GameObject instatnce = (GameObject)UnityEngine.Object.Instantiate(prefab, dialogTr);
            instatnce.SetActive(true);

            endingSceneTr = instatnce.GetComponent<RectTransform>();
            // As first sibling, the ending scene is drawn beneath the dialog's other UI children.
            endingSceneTr.SetAsFirstSibling();

            // 배경 다음으로 그린다.
            int sortOrder = canvas.sortingOrder - endingSceneTr.childCount;

            // Fills characters, keyed by character id, which the save step and cleanup rely on.
            UICharacterManager.ProcessCharacterReplace(dialogTr, endingSceneTr, canvas, sortOrder, characters);
        }

        private void CleanupEndingPrefab()
        {
            // Values are copied to a list and released last to first. The dictionary is cleared
            // only afterwards.
            var characterList = characters.Values.ToList();
            for (int i = characterList.Count - 1; i >= 0; i--)
            {
                UICharacterManager.Cleanup(characterList[i]);
            }
            characters.Clear();

            if (endingSceneTr != null)
            {
                GameObjectEx.Destroy(endingSceneTr.gameObject);
                endingSceneTr = null;
            }
        }

        private IEnumerator TakeScreenshot()
        {
            // The buttons are hidden so they do not appear in the capture. They return after the
            // preview finishes plus a 0.2-second wait.
            SetUIVisibleStatus(false);

            SoundModule.PlaySound("TakeScreenshot");
            TransitionModule.Fade(TransitionDirection.OutIn, 0.1f, Color.white);

            // The capture waits until the 0.1-second white out-in fade reports Ended.
            yield return WaitFor.Message<TransitionModule.Ended>();

            ScreenshotModule.CaptureAndPreview(null);
            yield return WaitFor.Message<ScreenshotModule.Finished>();

            yield return WaitFor.Seconds(0.2f);

            SetUIVisibleStatus(true);
        }

        private void SaveChapterClearInfo(string chapterId, DateTime clearTime)
        {
            var stroyClear = new StoryClearData()
            {
                StoryId = chapterId,
                ClearTime = clearTime,
            };

            // Only characters present in the current worn-costume storage are recorded. Each gets
            // a copy of its worn costume items, and the others are skipped.
            foreach (var aSpineCharData in characters)
            {
                if (!CostumeStorage.WearCostumes.Raw.ContainsKey(aSpineCharData.Key))
                    continue;

                var costumeList = new List<CostumeItem>();
                var costumeValue = CostumeStorage.WearCostumes.Raw[aSpineCharData.Key].Values;
                foreach (var costume in costumeValue)
                {
                    costumeList.Add(costume);
                }

                stroyClear.CharacterCostumes.Add(aSpineCharData.Key, costumeList);
            }

            // AddOrUpdate lets clearing the same chapter again overwrite the earlier record.
            // Storage is saved straight away.
            StoryStorage.StoryClearInfo.AddOrUpdate(chapterId, stroyClear);

            StorageModule.Save<StoryStorage>();
        }
        #endregion
    }
}
