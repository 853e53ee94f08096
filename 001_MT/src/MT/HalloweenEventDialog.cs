/*
 * Shows a limited-time Halloween shop with three costume bundles, each sold through
 * LimitedCostumeModule.TryBuyItem at a fixed price. OnSetup caches per-slot widgets in lists whose
 * index i matches EVENT_ITMES[i], writes the prices, and starts a once-per-game-second loop. That
 * loop refreshes a six-digit countdown from LimitedCostumeMenu and greys out or unlocks each slot
 * depending on ownership and sale status. The in and out animations run separate chores that
 * dispatch UICharacterEffect messages to show two dressed characters beside the dialog and hide
 * them again.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MT.Common;
using MT.Model;

namespace MT
{ 
    public class HalloweenEventDialog : Dialog {
        /// <summary>
        /// Bundle order is fixed: index 0, 1 and 2 feed the Goods/0..2 slots, OkButton0..2 handlers
        /// and price labels. Prices are 900, 3500 and 5500.
        /// </summary>
        public static readonly List<LimitedCostumeModule.ItemInfo> EVENT_ITMES = new List<LimitedCostumeModule.ItemInfo>()
        {
            new LimitedCostumeModule.ItemInfo { Items = new List<CostumeItem>(){CostumeItem.FromUniqueKey("Cosmetic/jamie/PumpkinMask"), CostumeItem.FromUniqueKey("Cosmetic/jerome/PumpkinMask")},Price = 900 },
            new LimitedCostumeModule.ItemInfo { Items = new List<CostumeItem>(){CostumeItem.FromUniqueKey("Cosmetic/jerome/FrankenCap"), CostumeItem.FromUniqueKey("Jacket/jerome/382"), CostumeItem.FromUniqueKey("Pants/jerome/383") },Price = 3500 },
            new LimitedCostumeModule.ItemInfo { Items = new List<CostumeItem>(){CostumeItem.FromUniqueKey("Cosmetic/jamie/WitchHat"), CostumeItem.FromUniqueKey("Jacket/jamie/379"), CostumeItem.FromUniqueKey("Pants/jamie/380")},Price = 5500 },
        };

        private const float CHARACTER_ANIMATION_DELAY = 0.2f;
        [Injection] private LimitedCostumeMenu limitedCostumeMenu = null;
        [Injection] private LimitedCostumeModule limitedCostumeModule = null;
        [SceneObject("UIRoot/DialogCanvas")] private Canvas canvas = null;
        /// <summary>
        /// Created and set up in OnSetup and cleaned up in OnCleanup; the character chores bail out
        /// while it is null.
        /// </summary>
        private UICharacterEffect uiCharacterEffect = null;

        [Managed]
        private Chore upateChore = null;
        [Managed]
        private Chore characterChore = null;

        /// <summary>
        /// These three lists are filled in OnSetup in slot order, and UpdateItemStatus indexes them
        /// in parallel with EVENT_ITMES.
        /// </summary>
        private List<ItemEffect> eventItemEffects = new List<ItemEffect>();
        private List<Button> eventItemButtons = new List<Button>();
        /// <summary>
        /// Six digit slots: two for days, two for hours and two for minutes.
        /// </summary>
        private List<Text> timeText = new List<Text>();

        public

        override string PrefabName
        {
            get { return "UI/HalloweenEventDialog"; }
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);

            PopupOpenSound = "PopUpShow02";

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            // Each slot's image, button, icon and text effects are grouped so
            // ItemEffect.SetEnabled can toggle them together.
            eventItemEffects.Add(new ItemEffect() { ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/0/ItemImage"), ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0"), IconEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0/Icon"), TextEffect = Tr.FindChildByPath<UIEffect>("Goods/0/OkButton0/Text") });
            eventItemEffects.Add(new ItemEffect() { ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/1/ItemImage"), ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1"), IconEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1/Icon"), TextEffect = Tr.FindChildByPath<UIEffect>("Goods/1/OkButton1/Text") });
            eventItemEffects.Add(new ItemEffect() { ImageEffect = Tr.FindChildByPath<UIEffect>("Goods/2/ItemImage"), ButtonEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2"), IconEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2/Icon"), TextEffect = Tr.FindChildByPath<UIEffect>("Goods/2/OkButton2/Text") });

            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/0/OkButton0"));
            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/1/OkButton1"));
            eventItemButtons.Add(Tr.FindChildByPath<Button>("Goods/2/OkButton2"));

            timeText.Add(Tr.FindChildByPath<Text>("Time/0/Num"));
            timeText.Add(Tr.FindChildByPath<Text>("Time/1/Num"));
            timeText.Add(Tr.FindChildByPath<Text>("Time/2/Num"));
            timeText.Add(Tr.FindChildByPath<Text>("Time/3/Num"));
            timeText.Add(Tr.FindChildByPath<Text>("Time/4/Num"));
            timeText.Add(Tr.FindChildByPath<Text>("Time/5/Num"));

            // Price labels are written once here; they read the same EVENT_ITMES entries the
            // purchase handlers use.
            Text goldTextA = Tr.FindChildByPath<Text>("Goods/0/OkButton0/Text");
            LimitedCostumeModule.ItemInfo i0 = EVENT_ITMES[0];
            goldTextA.SetText(i0.Price.ToString());

            Text goldTextB = Tr.FindChildByPath<Text>("Goods/1/OkButton1/Text");
            LimitedCostumeModule.ItemInfo i1 = EVENT_ITMES[1];
            goldTextB.SetText(i1.Price.ToString());

            Text goldTextC = Tr.FindChildByPath<Text>("Goods/2/OkButton2/Text");
            LimitedCostumeModule.ItemInfo i2 = EVENT_ITMES[2];
            goldTextC.SetText(i2.Price.ToString());

            // Started last because UpdateChore indexes into the lists filled above on its first
            // pass.
            upateChore = Chore.Execute(UpdateChore);

            return true;
        }

        protected override void OnCleanup()
        {
            // Lists are emptied so a later OnSetup starts again from index 0 when it re-adds its
            // entries.
            eventItemEffects.Clear();
            eventItemButtons.Clear();
            timeText.Clear();

            if (uiCharacterEffect != null) { uiCharacterEffect.Cleanup(); }

            base.OnCleanup();
        }

        [Handler("./OkButton0", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton0(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
            // The callback closes the dialog with Ok, so the dialog stays open unless TryBuyItem
            // invokes it.
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[0], () =>
            {
                Confirm(DialogConfirmType.Ok);
            });
        }

        [Handler("./OkButton1", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton1(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[1], () =>
            {
                Confirm(DialogConfirmType.Ok);
            });
        }

        [Handler("./OkButton2", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton2(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[2], () =>
            {
                Confirm(DialogConfirmType.Ok);
            });
        }
        [Handler("./CloseButton")]
        private void Handler_CancelButton(InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick", 1.0f, 0.0f);
            Cancel(DialogCancelType.Cancel);
        }

        public static HalloweenEventDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            HalloweenEventDialog dialog = new HalloweenEventDialog() { Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            // The character chore is started without waiting, so the characters appear while the
            // base in-animation plays.
            characterChore = Chore.Execute(ShowCharacter);
            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            // Reassigning characterChore replaces the handle to the show chore with the hide
            // chore.
            characterChore = Chore.Execute(HideCharacter);
            yield return base.OutAnimation();
        }

        private IEnumerator UpdateChore()
        {
            // Runs until the chore is stopped, refreshing the countdown and slot states once per
            // game second.
            while (true)
            {
                UpdateRemainTime();
                UpdateItemStatus();
                yield return WaitFor.GameSeconds(1.0f);
            }
        }

        private void UpdateRemainTime()
        {
            if (limitedCostumeMenu.IsOnSale())
            {
                TimeSpan t = limitedCostumeMenu.GetRemainTimeSpan();
                // Each value is zero-padded to two characters and split into single digits. For
                // example, 3 days 7 hours 45 minutes gives "03", "07" and "45", which become
                // 0,3,0,7,4,5.
                string day = string.Format("{0:00}", t.Days);
                string hour = string.Format("{0:00}", t.Hours);
                string minute = string.Format("{0:00}", t.Minutes);

                timeText[0].SetText(day[0].ToString());
                timeText[1].SetText(day[1].ToString());
                timeText[2].SetText(hour[0].ToString());
                timeText[3].SetText(hour[1].ToString());
                timeText[4].SetText(minute[0].ToString());
                timeText[5].SetText(minute[1].ToString());
            }
            else {
                // Outside the sale window every digit reads 0.
                foreach (var i in timeText)
                {
                    i.SetText("0");
                }
            }
        }

        private void UpdateItemStatus()
        {
            for (int i = 0; i < EVENT_ITMES.Count; i++)
            {
                // A bundle counts as owned only when every one of its items is in
                // CostumeStorage.CollectCostumes. A bundle with an empty Items list stays true.
                bool isEnough = true;
                foreach (CostumeItem item in EVENT_ITMES[i].Items)
                {
                    if (!CostumeStorage.CollectCostumes.Contains(item))
                    {
                        isEnough = false;
                        break;
                    }
                }
                // The slot's UIEffect components are enabled when the bundle is already owned.
                this.eventItemEffects[i].SetEnabled(isEnough);
                // Buying is possible only while the sale runs and at least one item is missing.
                // For example, if the cap and jacket are owned but not the pants, the button stays
                // enabled.
                eventItemButtons[i].enabled = limitedCostumeMenu.IsOnSale() && !isEnough;
            }
            
        }

        

        private IEnumerator ShowCharacter()
        {
            if (uiCharacterEffect == null) { yield break; }

            // Holds the character display back briefly so the dialog's own in-animation has
            // started.
            yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

            UICharacterEffect.Show show = new UICharacterEffect.Show()
            {
                SortingOrder = canvas.sortingOrder + 2
            };

            // The left character wears the items of bundle 2 and the right character those of
            // bundle 1.
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jamie/WitchHat"));
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jamie/379"));
            show.LeftCostumes.Add(CostumeItem.FromUniqueKey("Pants/jamie/380"));

            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Cosmetic/jerome/FrankenCap"));
            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Jacket/jerome/382"));
            show.RightCostumes.Add(CostumeItem.FromUniqueKey("Pants/jerome/383"));

            show.Dispatch();
            // The animation message is dispatched only after UICharacterEffect reports Shown, so
            // it targets characters that already exist.
            yield return WaitFor.Message<UICharacterEffect.Shown>();
            UICharacterEffect.Animation animation = new UICharacterEffect.Animation();

            // Both sides get Change5 as their animation and Standing as their loop animation.
            animation.LeftCharacter = CharacterAnimation.AnimType.Change5;
            animation.RightCharacter = CharacterAnimation.AnimType.Change5;
            animation.LeftAnimationLoop = CharacterAnimation.AnimType.Standing;
            animation.RightAnimationLoop = CharacterAnimation.AnimType.Standing;

            animation.Dispatch();
        }

        private IEnumerator HideCharacter()
        {
            if (uiCharacterEffect == null) { yield break; }
            UICharacterEffect.Hide hide = new UICharacterEffect.Hide();

            hide.Dispatch();
        }

        /// <summary>
        /// Groups the four UIEffect components of one goods slot. SetEnabled only sets properties
        /// on referenced components, so calling it on the copy returned by the list indexer still
        /// changes the UI.
        /// </summary>
        private struct ItemEffect {
            public UIEffect ImageEffect;
            public UIEffect ButtonEffect;
            public UIEffect IconEffect;
            public UIEffect TextEffect;

            public void SetEnabled(bool status) {
                ImageEffect.enabled = status;
                ButtonEffect.enabled = status;
                IconEffect.enabled = status;
                TextEffect.enabled = status;
            }
        }
    }
}
