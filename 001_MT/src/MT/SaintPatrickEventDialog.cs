/*
 * Shows a limited-time costume shop with three fixed bundles, each with a price and its own buy
 * button. OnSetup ties each EVENT_ITMES entry by index to the prefab nodes "Goods/i" and
 * "OkButtoni", then starts a chore that refreshes the countdown and the button states once per
 * game second. Opening the dialog also starts a separate chore that stages two dressed characters
 * above the dialog canvas, and closing it dispatches their hide message. Each buy handler passes
 * its bundle to LimitedCostumeModule.TryBuyItem with Confirm as the callback.
 */
namespace MT
{
    using Melvezo;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class SaintPatrickEventDialog : Dialog
    {
        // Fields

        public static readonly List<LimitedCostumeModule.ItemInfo> EVENT_ITMES = new List<LimitedCostumeModule.ItemInfo>()
        {
            new LimitedCostumeModule.ItemInfo()
            {
                Items = new List<Common.CostumeItem>()
                {
                    Common.CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickRoundHat"),
                    Common.CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickRoundHat"),
                },
                Price = 900,
            },
            new LimitedCostumeModule.ItemInfo()
            {
                Items = new List<Common.CostumeItem>()
                {
                    Common.CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickHat"),
                    Common.CostumeItem.FromUniqueKey("Jacket/jerome/680"),
                    Common.CostumeItem.FromUniqueKey("Pants/jerome/681"),
                },
                Price = 5500,
            },
            new LimitedCostumeModule.ItemInfo()
            {
                Items = new List<Common.CostumeItem>()
                {
                    Common.CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickHat"),
                    Common.CostumeItem.FromUniqueKey("Jacket/jamie/677"),
                    Common.CostumeItem.FromUniqueKey("Pants/jamie/678"),
                },
                Price = 12000,
            },
        };

        /// <summary>
        /// Seconds ShowCharacter waits before dispatching its show message.
        /// </summary>
        private const float CHARACTER_ANIMATION_DELAY = 0.2f;

        [Injection]
        private LimitedCostumeMenu limitedCostumeMenu;
        [Injection]
        private LimitedCostumeModule limitedCostumeModule;
        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        private Text timeText;
        private UICharacterEffect uiCharacterEffect;

        [Managed]
        private Chore upateChore;
        [Managed]
        private Chore characterChore;

        /// <summary>
        /// Parallel to EVENT_ITMES and eventItemButtons; OnSetup fills all of them in the same
        /// index order, and UpdateItemStatus relies on that.
        /// </summary>
        private List<ItemEffect> eventItemEffects = new List<ItemEffect>();
        private List<Button> eventItemButtons = new List<Button>();

        // Properties

        public override String PrefabName => "UI/SaintPatrickEventDialog";

        // Methods

        public static SaintPatrickEventDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new SaintPatrickEventDialog() { Options = options };
            DialogModule.Show(dialog);
            return dialog;
        }

        /// <summary>
        /// Each lookup path is built from the loop index, so with three entries the second slot
        /// reads "Goods/1/ItemImage" and "Goods/1/OkButton1/Icon". The button's Text node gets the
        /// price here and is also kept as an effect target.
        /// </summary>
        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            PopupOpenSound = "PopUpShow02";

            uiCharacterEffect = new UICharacterEffect();
            uiCharacterEffect.Setup();

            for (int i = 0; i < EVENT_ITMES.Count; i++)
            {
                string goodsPath = "Goods/" + i;
                string buttonPath = goodsPath + "/OkButton" + i;

                eventItemEffects.Add(new ItemEffect()
                {
                    ImageEffect = Tr.FindChildByPath<UIEffect>(goodsPath + "/ItemImage"),
                    ButtonEffect = Tr.FindChildByPath<UIEffect>(buttonPath),
                    IconEffect = Tr.FindChildByPath<UIEffect>(buttonPath + "/Icon"),
                    TextEffect = Tr.FindChildByPath<UIEffect>(buttonPath + "/Text"),
                });
                eventItemButtons.Add(Tr.FindChildByPath<Button>(buttonPath));

                Text priceText = Tr.FindChildByPath<Text>(buttonPath + "/Text");
                TextExForLocalize.SetText(priceText, EVENT_ITMES[i].Price.ToString());
            }

            timeText = Tr.FindChildByPath<Text>("Time/Text");

            // UpdateChore starts only after the lists and timeText exist, because its first pass
            // reads all of them at once.
            upateChore = Chore.Execute(UpdateChore);
            return true;
        }

        protected override void OnCleanup()
        {
            // Lists are cleared so a later OnSetup on the same instance starts from empty lists
            // instead of appending to old ones.
            eventItemEffects.Clear();
            eventItemButtons.Clear();
            timeText = null;

            if (uiCharacterEffect != null)
            {
                uiCharacterEffect.Cleanup();
            }

            base.OnCleanup();
        }

        protected override IEnumerator InAnimation()
        {
            // ShowCharacter runs as its own chore, so the character staging proceeds alongside the
            // base open animation instead of delaying it.
            characterChore = Chore.Execute(ShowCharacter);
            yield return base.InAnimation();
        }

        protected override IEnumerator OutAnimation()
        {
            characterChore = Chore.Execute(HideCharacter);
            yield return base.OutAnimation();
        }

        [Handler("./OkButton0", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton0(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // ChoreScheme.Single on the handler attribute governs repeated clicks during the
            // purchase; on its own path the dialog only confirms when TryBuyItem invokes the
            // callback.
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[0], () => Confirm());
        }

        [Handler("./OkButton1", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton1(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[1], () => Confirm());
        }

        [Handler("./OkButton2", ChoreScheme.Single)]
        private IEnumerator Handler_OkButton2(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            yield return limitedCostumeModule.TryBuyItem(EVENT_ITMES[2], () => Confirm());
        }

        [Handler("./CloseButton")] // X button
        private void Handler_CancelButton(Melvezo.InputAssistant.Clicked msg)
        {
            SoundModule.PlaySound("ButtonClick");
            // 어떤 행동을 하던 닫는다
            Cancel();
        }

        /// <summary>
        /// Loops without an exit condition, so it ends only when its chore is stopped. The first
        /// pass runs at once, so the timer and buttons are filled before the first one-second wait.
        /// </summary>
        private IEnumerator UpdateChore()
        {
            while (true)
            {
                UpdateRemainTime();
                UpdateItemStatus();
                yield return WaitFor.GameSeconds(1f);
            }
        }

        private void UpdateRemainTime()
        {
            TimeSpan remain = limitedCostumeMenu.GetRemainTimeSpan();
            TextExForLocalize.SetLocalizedTimeSpanShort(timeText, remain);
        }

        /// <summary>
        /// A bundle counts as owned only when every one of its items is in the collected costumes;
        /// an empty Items list would count as owned. Example: if two of the three items in entry 1
        /// are collected, ownsAll is false, the effects stay off and the button stays enabled while
        /// the sale is on. Once all are owned, the effects turn on and the button is disabled.
        /// </summary>
        private void UpdateItemStatus()
        {
            for (int i = 0; i < EVENT_ITMES.Count; i++)
            {
                bool ownsAll = true;
                foreach (Common.CostumeItem item in EVENT_ITMES[i].Items)
                {
                    if (!Model.CostumeStorage.CollectCostumes.Contains(item))
                    {
                        ownsAll = false;
                        break;
                    }
                }

                eventItemEffects[i].SetEnabled(ownsAll);
                eventItemButtons[i].enabled = limitedCostumeMenu.IsOnSale() && !ownsAll;
            }
        }

        private IEnumerator ShowCharacter()
        {
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

            // Sorting order is two above the dialog canvas so the characters draw in front of it.
            // The left outfit is the same three keys as entry 2 and the right outfit the same
            // three as entry 1.
            var show = new UICharacterEffect.Show() { SortingOrder = canvas.sortingOrder + 2 };
            show.LeftCostumes.Add(Common.CostumeItem.FromUniqueKey("Cosmetic/jamie/StPatrickHat"));
            show.LeftCostumes.Add(Common.CostumeItem.FromUniqueKey("Jacket/jamie/677"));
            show.LeftCostumes.Add(Common.CostumeItem.FromUniqueKey("Pants/jamie/678"));
            show.RightCostumes.Add(Common.CostumeItem.FromUniqueKey("Cosmetic/jerome/StPatrickHat"));
            show.RightCostumes.Add(Common.CostumeItem.FromUniqueKey("Jacket/jerome/680"));
            show.RightCostumes.Add(Common.CostumeItem.FromUniqueKey("Pants/jerome/681"));
            show.Dispatch(null);

            // The animation message is only dispatched after UICharacterEffect reports Shown, so
            // it targets characters that already exist.
            yield return WaitFor.Message<UICharacterEffect.Shown>(null);

            new UICharacterEffect.Animation()
            {
                LeftCharacter = CharacterAnimation.AnimType.Change5,
                RightCharacter = CharacterAnimation.AnimType.Change5,
                LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                RightAnimationLoop = CharacterAnimation.AnimType.Standing,
            }.Dispatch(null);
        }

        private IEnumerator HideCharacter()
        {
            if (uiCharacterEffect == null)
            {
                yield break;
            }

            new UICharacterEffect.Hide().Dispatch(null);
        }

        /// <summary>
        /// Groups the four effects of one slot so they can be switched on or off together.
        /// </summary>
        private struct ItemEffect
        {
            public UIEffect ImageEffect;
            public UIEffect ButtonEffect;
            public UIEffect IconEffect;
            public UIEffect TextEffect;

            public void SetEnabled(bool status)
            {
                ImageEffect.enabled = status;
                ButtonEffect.enabled = status;
                IconEffect.enabled = status;
                TextEffect.enabled = status;
            }
        }
    }
}
