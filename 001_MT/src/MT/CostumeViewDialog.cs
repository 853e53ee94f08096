/*
 * Shows one or two character figures in a dialog with an optional localized description, and loops
 * an animation on each. Show sets the description key and character list before handing the dialog
 * to DialogModule.Show, and OnSetup reads them. OnSetup finds the slot transforms, hides the
 * description panel when there is no key, then places the characters. Each character gets a
 * CharacterAnimation and a chore that alternates a random dress-room animation with standing.
 * OnCleanup stops the chores and cleans up the animations. It then cleans up the characters,
 * destroys the root and clears Tr before the base cleanup runs.
 */
using System.Collections;
using System.Collections.Generic;

using Melvezo;

using UnityEngine;
using UnityEngine.UI;



namespace MT
{
    public class CostumeViewDialog : Dialog
    {
        public override string PrefabName => "UI/CostumeViewDialog";



        /// <summary>
        /// Its sortingOrder is the base for the characters' sorting orders, so they draw above this
        /// canvas.
        /// </summary>
        [SceneObject("UIRoot/DialogCanvas")] private Canvas dialogCanvas;
        private RectTransform characterCenter;
        private RectTransform characterLeft;
        private RectTransform characterRight;
        private RectTransform desc;
        private Text descText;
        /// <summary>
        /// Null or empty hides the description panel instead of localizing text.
        /// </summary>
        private string descTextKey;

        /// <summary>
        /// Only a count of one or two places characters; any other count leaves all three slots
        /// hidden, and a null list throws at Count.
        /// </summary>
        private List<UICharacterInfo> charInfos;

        private List<CompositeSpineCharacter> characters = new List<CompositeSpineCharacter>();
        private List<CharacterAnimation> charAnims = new List<CharacterAnimation>();
        /// <summary>
        /// animChore1 drives the center or left character, animChore2 the right one; both are
        /// stopped in OnCleanup.
        /// </summary>
        private Chore animChore1;
        private Chore animChore2;



        protected override bool OnSetup(RectTransform parentTr)
        {
            // The base spawns the prefab and sets Tr, so it must run before the child lookups
            // below.
            base.OnSetup(parentTr);


            this.characterCenter = Tr.FindChildByPath<RectTransform>("CharacterCenter");
            this.characterLeft = Tr.FindChildByPath<RectTransform>("CharacterLeft");
            this.characterRight = Tr.FindChildByPath<RectTransform>("CharacterRight");
            this.desc = Tr.FindChildByPath<RectTransform>("Desc");
            this.descText = Tr.FindChildByPath<Text>("Desc/Text");

            // This runs before SetupPrefab because AddCharacter reads whether desc is active to
            // choose each slot's Y offset.
            if (!descTextKey.IsNullOrEmpty())
                descText.SetLocalizedText(descTextKey);
            else
                desc.SetActive(false);

            SetupPrefab();
            return true;
        }

        protected override void OnCleanup()
        {
            // The chores stop first, so no loop keeps calling Play on an animation that has been
            // cleaned up.
            Smart.Cleanup(ref animChore1);
            Smart.Cleanup(ref animChore2);

            foreach (var animation in charAnims)
            {
                animation.Cleanup();
            }
            charAnims.Clear();

            this.charInfos = null;

            // CleanupPrefab sets Tr to null, so the base cleanup's Tr check finds null and skips
            // its own unregister and despawn step.
            CleanupPrefab();


            base.OnCleanup();
        }



        //---------------------------------------
        // UI 버튼 핸들러
        //---------------------------------------

        [Handler("./CloseButton")]
        void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            Cancel(DialogCancelType.Close);
        }



        /// <summary>
        /// 다이얼로그를 즉시 표시한다.
        /// </summary>
        public static CostumeViewDialog Show(string descTextKey_, List<UICharacterInfo> charInfoList, DialogOptions options = DialogOptions.AutoClose)
        {
            // OnSetup reads descTextKey and charInfos, so they are assigned here before the dialog
            // is passed on.
            var dialog = new CostumeViewDialog()
            {
                descTextKey = descTextKey_,
                charInfos = charInfoList,
                Options = options,
            };

            DialogModule.Show(dialog);
            return dialog;
        }

        private void SetupPrefab()
        {
            // One above the dialog canvas; for example, a canvas order of 10 gives a base of 11,
            // and a slot at sibling index 2 draws at 13.
            int baseSortingOrder = dialogCanvas.sortingOrder + 1;

            // All slots start hidden, and AddCharacter shows only the ones used.
            characterCenter.SetActive(false);
            characterLeft.SetActive(false);
            characterRight.SetActive(false);

            if (charInfos.Count == 1)
            {
                AddCharacter(baseSortingOrder, characterCenter, charInfos[0], ref animChore1);
            }
            else if (charInfos.Count == 2)
            {
                AddCharacter(baseSortingOrder, characterLeft, charInfos[0], ref animChore1);
                AddCharacter(baseSortingOrder, characterRight, charInfos[1], ref animChore2);
            }
        }

        private void AddCharacter(int baseSortingOrder, RectTransform tr, UICharacterInfo info, ref Chore animChore)
        {
            tr.SetActive(true);
            // Only Y changes: 20 when the description is shown, 0 otherwise; X stays as laid out.
            tr.anchoredPosition = tr.anchoredPosition.OverrideY(desc.GetActiveSelf() ? 20 : 0);

            // Adding the sibling index gives each slot its own order, so the left and right
            // characters do not share one.
            int sortingOrder = baseSortingOrder + tr.GetSiblingIndex();
            var character = UICharacterManager.CharacterReplace(tr, info, dialogCanvas, sortingOrder);
            characters.Add(character);

            var animation = new CharacterAnimation();
            animation.Initialize(character);
            charAnims.Add(animation);

            // The chore is written back through ref into the field, so OnCleanup can stop it.
            animChore = Chore.Execute(PlayRandomAnimation, animation);
        }
        private void CleanupPrefab()
        {
            foreach (var character in characters)
            {
                UICharacterManager.Cleanup(character);
            }

            GameObjectEx.Destroy(Tr.gameObject);
            Tr = null;
        }

        /// <summary>
        /// The loop never ends by itself; it stops only when the chore running it is cleaned up.
        /// </summary>
        private IEnumerator PlayRandomAnimation(CharacterAnimation animation)
        {
            while (true)
            {
                animation.PlayRandom(CharacterAnimation.AnimGroup.DressRoom);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
                animation.Play(CharacterAnimation.AnimType.Standing);
                yield return WaitFor.Message<CharacterAnimation.AnimationCompleted>(animation);
            }
        }
    }
}
