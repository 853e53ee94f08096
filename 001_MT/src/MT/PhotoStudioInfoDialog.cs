/*
 * Shows a photo studio event notice in one of four stages (Begin, Info, Complete, End), with a
 * costumed character and a time line. Show sets the stage and event id before DialogModule.Show,
 * and OnSetup then reads them. OnSetup loads the event's three rewards, picks panel visibility and
 * texts by stage, and dresses the character from the rewards' costume items. Update refreshes the
 * time text every frame. OnCleanup releases the characters and destroys the dialog's object before
 * the base cleanup runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine.UI;


namespace MT
{
    public class PhotoStudioInfoDialog : Dialog
    {
        public enum DialogType
        {
            Begin,
            Info,
            Complete,
            End
        }
        #region //data

        [SceneObject("UIRoot/DialogCanvas")]
        Canvas dialogCanvas;

        [Injection]
        NonstopEventDataManager dataManager;

        /// <summary>
        /// Holds the event's rewards in order: index 0 is contentSubId 1, up to index 2 for
        /// contentSubId 3. Info uses the current phase as an index into this list.
        /// </summary>
        List<EventRewardDB.Item> rewardItems = new List<EventRewardDB.Item>();
        /// <summary>
        /// Maps a character id to the character placed in the dialog. It is handed to
        /// ProcessCharacterReplace and is only read afterwards through ContainsKey, so a missing id
        /// just skips dressing.
        /// </summary>
        Dictionary<string, CompositeSpineCharacter> characters = new Dictionary<string, CompositeSpineCharacter>();

        protected RectTransform ImageInfo;
        protected RectTransform ImageEnd;
        protected RectTransform OkButton;
        protected RectTransform CloseButton;
        protected Text ContentText;
        protected Text TimeText;
        protected Text OkButtonText;

        #endregion

        #region //get set

        public override string PrefabName { get { return "UI/PhotoStudioInfoDialog"; } }
        public DialogType DialogSetupType { get; protected set; }
        public string EventId { get; private set; }

        /// <summary>
        /// Child path under Tr whose RectTransform receives the characters. It is set by the stage
        /// switch and used in SetupPrefab.
        /// </summary>
        private string parentName;
        #endregion

        #region //public override func

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            ImageInfo = Tr.FindChildByPath<RectTransform>("ImageInfo");
            ImageEnd = Tr.FindChildByPath<RectTransform>("ImageEnd");
            OkButton = Tr.FindChildByPath<RectTransform>("OkButton");
            CloseButton = Tr.FindChildByPath<RectTransform>("CloseButton");
            ContentText = Tr.FindChildByPath<Text>("ContentText");
            TimeText = Tr.FindChildByPath<Text>("Time/Text");
            OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");

            // EventId must already be set here, so the dialog has to be built through Show or an
            // initializer like it.
            for (int i = 0; i < 3; i++) //0، 1، 2 인덱스가 존재합니다. 습득 순서대로 등록됩니다.
            {
                rewardItems.Add(EventRewardDB.Get(EventId, "NonstopEvent", i + 1)); //EventId 와, contentId 의 NonstopEvent 를 담았습니다. 마찬가지로 contentSubId 는 1, 2, 3 이 존재합니다.
            }

            // CloseButton is turned off in all four stages, so OkButton is the only button shown.
            // Only End swaps ImageInfo for ImageEnd.
            switch (DialogSetupType)
            {
                case DialogType.Begin:
                    ImageInfo.SetActive(true);
                    ImageEnd.SetActive(false);
                    OkButton.SetActive(true);
                    CloseButton.SetActive(false);

                    ContentText.SetLocalizedText("desc_studioStart_2");
                    OkButtonText.SetLocalizedText("btn_ok");

                    parentName = "ImageInfo";
                    break;
                case DialogType.Info:
                    ImageInfo.SetActive(true);
                    ImageEnd.SetActive(false);
                    OkButton.SetActive(true);
                    CloseButton.SetActive(false);

                    // The phase must be 0, 1 or 2 to index the three rewards. For example, phase 1
                    // reads the reward with contentSubId 2 and shows its NoticeText, falling back
                    // to desc_studioStart_1 when that text is empty.
                    int curProgress = dataManager.CurrentProgress.Phase;
                    ContentText.SetLocalizedText(!rewardItems[curProgress].NoticeText.IsNullOrEmpty() ? rewardItems[curProgress].NoticeText : "desc_studioStart_1");
                    OkButtonText.SetLocalizedText("btn_ok");

                    parentName = "ImageInfo";
                    break;
                case DialogType.Complete:
                    ImageInfo.SetActive(true);
                    ImageEnd.SetActive(false);
                    OkButton.SetActive(true);
                    CloseButton.SetActive(false);

                    ContentText.SetLocalizedText("desc_studioEnd_2");
                    OkButtonText.SetLocalizedText("btn_ok");

                    parentName = "ImageInfo";
                    break;
                case DialogType.End:
                    ImageInfo.SetActive(false);
                    ImageEnd.SetActive(true);
                    OkButton.SetActive(true);
                    CloseButton.SetActive(false);

                    ContentText.SetLocalizedText("desc_studioEnd_1");
                    OkButtonText.SetLocalizedText("btn_ok");


                    parentName = "ImageEnd";
                    break;
            }

            // The time text is filled once here so the first frame is correct before Update takes
            // over.
            UpdateTimeText();
            // Runs after the switch because it needs parentName.
            SetupPrefab();

            return true;
        }
        /// <summary>
        /// Begin and Info show a live countdown, so the text is recomputed every frame rather than
        /// only once.
        /// </summary>
        public override void Update()
        {
            UpdateTimeText();

            base.Update();
        }

        protected override void OnCleanup()
        {
            // The characters and Tr are torn down here, before the base cleanup.
            CleanupPrefab();

            base.OnCleanup();
        }
        #endregion

        #region //event
        [Handler("./OkButton")]
        void Handler_OkButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Confirm(DialogConfirmType.Ok);
        }

        [Handler("./CloseButton")]
        void Handler_CloseButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Cancel);
        }
        #endregion

        #region //static func
        public static PhotoStudioInfoDialog Show(DialogType dialogType, string eventId, DialogOptions options = DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside)
        {
            var dialog = new PhotoStudioInfoDialog() { DialogSetupType = dialogType, EventId = eventId, Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }
        #endregion

        /// <summary>
        /// Collects every costume item across the three rewards, then works out which character to
        /// dress. The default is jamie. If the first costume belongs to another id, jamie is mapped
        /// to that id so the prefab's character is replaced. Only costumes for that one character
        /// are applied. For example, costumes [ann, ann, jamie] replace jamie with ann, and the
        /// jamie costume is skipped.
        /// </summary>
        private void SetupPrefab()
        {
            var list = new List<CostumeItem>();
            foreach (var item in rewardItems)
            {
                list.AddRange(item.CostumeItems);
            }
            //CostumeItem 부분이 string의 id 키를 가지고 연결해줍니다. id가 어디 있는지는 CooperationCostumes 의 characterId 참조

            var characterId = "jamie";
            var replaceIdDict = new Dictionary<string, string>();
            if (list.Count > 0)
            {
                if (list[0].CharacterId != characterId) //리스트 0번에 있는 캐릭터id가 jamie가 아니면 아래를 실행합니다.
                {
                    characterId = list[0].CharacterId; //캐릭터id에 리스트 0번에 있는 캐릭터id를 담고
                    replaceIdDict.Add("jamie", characterId);
                }
            }

            // One above the dialog canvas, so the characters are drawn over the dialog's own UI.
            int sortingLayer = dialogCanvas.sortingOrder + 1;
            UICharacterManager.ProcessCharacterReplace(Tr, Tr.FindChildByPath<RectTransform>(parentName), dialogCanvas,
                sortingLayer, characters, replaceIdDict);

            if (list.Count > 0 && characters.ContainsKey(characterId)) //리스트 갯수가 0보다 크고 characterId를 포함하고 있다면
            {
                var character = characters[characterId];
                foreach (var costume in list)
                {
                    if (costume.CharacterId != characterId)
                        continue;

                    character.SetCostume(costume);
                }
                // Applied once after all SetCostume calls, so costumes only take effect together.
                character.Apply(); //바로 적용해줍니다.
            }
        }

        private void CleanupPrefab()
        {
            // The values are copied to a list before Cleanup is called on each one, in reverse
            // order.
            var charList = characters.Values.ToList();
            for (int i = charList.Count - 1; i >= 0; --i)
            {
                UICharacterManager.Cleanup(charList[i]);
            }
            Tr.gameObject.Destroy();
            // Tr is cleared once its object is destroyed.
            Tr = null;
        }

        private void UpdateTimeText()
        {
            switch (DialogSetupType)
            {
                case DialogType.Begin:
                case DialogType.Info:
                    var remainTime = dataManager.GetRemainTime();
                    TimeText.SetLocalizedTimeSpanShort(remainTime);
                    break;
                case DialogType.Complete:
                case DialogType.End:
                    TimeText.SetLocalizedText("desc_timeEndTitle");
                    break;
            }
        }
    }
}
