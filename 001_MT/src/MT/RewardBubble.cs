/*
 * Shows a pooled reward popup on the dialog canvas. Setup spawns a prefab chosen by style, fills
 * in the optional text and the item icons, and hides the bubble with alpha 0. A reserved callback
 * then mirrors the bubble by tip direction, moves its pivot onto the anchor, places it and scales
 * it in. A pointer-down on the background calls Cleanup, which stops the tween and returns the
 * prefab to the pool. The hierarchy fields are valid only between Spawn and Despawn.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class RewardBubble : ResettableEntity<RewardBubble.Option>
    {
        /// <summary>
        /// OnSetup reads these fields once; changing them afterwards has no effect on a shown
        /// bubble.
        /// </summary>
        public class Option
        {
            /// <summary>
            /// A null or empty list leaves every item icon hidden.
            /// </summary>
            public List<ServerItem> RewardItems;
            public float            Scale = 1;
            /// <summary>
            /// An empty string hides the text label instead of showing a blank one.
            /// </summary>
            public string           Text  = string.Empty;
            /// <summary>
            /// Assigned after Align has moved the pivot onto the anchor, so this is where the tip
            /// lands.
            /// </summary>
            public Vector3          Position;
            public Style            Style;
            public TipDir           TipDir;
        }

        protected override bool OnSetup(Option option)
        {

            dialogCanvas.SetActive(true);

            // Throws for an undefined style before anything else is spawned or shown.
            Spawn(option.Style);

            rootTr.SetActive(true);

            if (option.Text.IsNullOrEmpty())
            {
                rewardBubbleText.gameObject.SetActive(false);
            }
            else
            {
                rewardBubbleText.gameObject.SetActive(true);
                rewardBubbleText.SetText(option.Text);
            }

            UpdateRewardBubble(option.RewardItems);

            // The prefab root is expected to carry a CanvasGroup.
            var canvasGroup = rootTr.GetComponent<CanvasGroup>();

            // The bubble stays invisible until the reserved callback sets alpha back to 1.
            canvasGroup.alpha = 0;

            DPCModule.Reserve(0, () =>
            {
                canvasGroup.alpha = 1;

                // Align runs before the position is set, because moving the pivot changes where
                // that position places the rect.
                Align(option.TipDir);

                rewardBubble.position = option.Position;

                // Starts at x 0 and y 0.5 and grows to (Scale, Scale) over 0.15 s. The handle is
                // kept so OnCleanup can stop it.
                rewardBubbleChore = Chore.Execute(TweenAnimation.Play, new TweenAnimation.Data()
                {
                    AnimType   = TweenAnimation.AnimationType.Scale,
                    EasingFunc = Easing.CubicOut,
                    RectTr     = rewardBubble,
                    ScaleFrom  = new Vector2(0f, 0.5f),
                    ScaleTo    = new Vector2(option.Scale, option.Scale),
                    Duration   = 0.15f
                });
            });

            // Always returns true, since an invalid style throws instead.
            return true;
        }

        protected override void OnCleanup()
        {
            // The tween is stopped before Despawn nulls the RectTransform it animates.
            Smart.Cleanup(ref rewardBubbleChore);

            // rootTr is null once Despawn has run, so a second cleanup does not return the prefab
            // to the pool twice.
            if (rootTr != null)
            {
                Despawn();
            }
        }

        /// <summary>
        /// Callers can keep the result to close the bubble early with Cleanup.
        /// </summary>
        public static RewardBubble Show(Option option)
        {
            var rewardBubble = new RewardBubble();

            rewardBubble.Setup(option);

            return rewardBubble;
        }

        [Handler("./Background")]
        void Handler(InputAssistant.PointerDown msg)
        {
            Cleanup();
        }

        [SceneObject("UIRoot/DialogCanvas")]RectTransform dialogCanvas;
        RectTransform                                     rootTr;
        RectTransform                                     rewardBubble;
        RectTransform                                     rewardBubbleItem;
        Text                                              rewardBubbleText;
        Chore                                             rewardBubbleChore;

        /// <summary>
        /// Both prefabs must contain the same child paths, because the lookups below are shared.
        /// </summary>
        void Spawn(Style style)
        {
            switch (style)
            {
                case Style.Upper:
                    rootTr             = PrefabPool.Spawn("UI/UpperRewardBubble", dialogCanvas).transform.RT();
                    break;
                case Style.Side:
                    rootTr = PrefabPool.Spawn("UI/SideRewardBubble", dialogCanvas).transform.RT();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(style), style, null);
            }

            rewardBubble       = rootTr.FindChildByPath<RectTransform>("RewardBubble");
            rewardBubbleItem   = rootTr.FindChildByPath<RectTransform>("RewardBubble/RewardItem");
            rewardBubbleText   = rootTr.FindChildByPath<Text>("RewardBubble/Text");

            // Paired with Unregister in Despawn.
            rootTr.Register(this);
        }

        void Despawn()
        {
            rootTr.Unregister(this);

            PrefabPool.Despawn(rootTr, true);

            // Nulling rootTr is what the guard in OnCleanup checks.
            rootTr = null;
            rewardBubble     = null;
            rewardBubbleItem = null;
            rewardBubbleText = null;
        }

        /// <summary>
        /// Left keeps the Bubble's x scale at 1 and Right mirrors it to -1, which carries the
        /// Anchor child to the other side. The layout is rebuilt first so the anchor's world
        /// position reflects the final size. That position is then converted into the pivot, so the
        /// scale tween grows out of the tip.
        /// </summary>
        void Align(TipDir tipDir)
        {
            var bubble = rewardBubble.FindChildByPath("Bubble");

            switch (tipDir)
            {
                case TipDir.Left:
                    bubble.localScale = bubble.localScale.OverrideX(1);
                    break;
                case TipDir.Right:
                    bubble.localScale = bubble.localScale.OverrideX(-1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tipDir), tipDir, null);
            }

            var anchor = bubble.FindChildByPath<RectTransform>("Anchor");

            LayoutRebuilder.ForceRebuildLayoutImmediate(rootTr);

            rewardBubble.pivot = rewardBubble.WorldPositionToPoint(anchor.position);
        }

        void UpdateRewardBubble(List<ServerItem> rewardData)
        {
            // Pooled instances can keep icons from an earlier use, so all of them are hidden
            // before any are turned on.
            foreach (Transform child in rewardBubbleItem.transform)
            {
                child.SetActive(false);
            }

            if (rewardData is null || rewardData.Count == 0)
            {
                return;
            }

            foreach (var serverItem in rewardData)
            {
                Transform go;

                // Each type maps to one named child, and types without a case are skipped. A
                // duplicate type reuses the same child, so the last count shown wins.
                switch (serverItem.Type)
                {
                    case ServerItemType.Coin:
                        go = rewardBubbleItem.FindChildByName<Transform>("Coin");
                        break;
                    case ServerItemType.BoosterRocketAndButterfly:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_0");
                        break;
                    case ServerItemType.BoosterCube:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_2");
                        break;
                    case ServerItemType.BoosterBomb:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_1");
                        break;
                    case ServerItemType.Eraser:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_3");
                        break;
                    case ServerItemType.Scissors:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_4");
                        break;
                    case ServerItemType.Hammer:
                        go = rewardBubbleItem.FindChildByName<Transform>("Booster_5");
                        break;
                    case ServerItemType.InfiniteHeart:
                        go = rewardBubbleItem.FindChildByName<Transform>("Heart");
                        break;
                    case ServerItemType.EventTicket:
                        go = rewardBubbleItem.FindChildByName<Transform>("EventTicket");
                        break;
                    case ServerItemType.InfiniteBoosterRocketAndButterfly:
                        go = rewardBubbleItem.FindChildByName<Transform>("InfiniteBooster_0");
                        break;
                    case ServerItemType.InfiniteBoosterBomb:
                        go = rewardBubbleItem.FindChildByName<Transform>("InfiniteBooster_1");
                        break;
                    case ServerItemType.InfiniteBoosterCube:
                        go = rewardBubbleItem.FindChildByName<Transform>("InfiniteBooster_2");
                        break;
                    default:
                        continue;
                }

                go.SetActive(true);
                // Time-limited types treat Count as minutes, so 90 becomes a 1 h 30 min span in
                // short localized form. Other types show a count such as "x3".
                go.FindChildByName<Text>("Num").SetText(serverItem.Type.IsTimeLimited() ? string.Format(I18N.GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(serverItem.Count))) : $"x{serverItem.Count}");
            }
        }

        /// <summary>
        /// Picks which prefab Spawn loads; any value other than these two throws.
        /// </summary>
        public enum Style
        {
            //화면의 위쪽에 보상 얻음 표시
            Upper,
            //아이템 옆에 보상 얻음 표시
            Side
        }

        /// <summary>
        /// Picks the horizontal mirroring in Align; any other value throws there.
        /// </summary>
        public enum TipDir
        {
            Left,
            Right
        }
    }
}
