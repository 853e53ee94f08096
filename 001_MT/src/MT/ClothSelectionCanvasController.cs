/*
 * Shows a costume-picking panel for one character and applies the chosen costume. The static Show
 * fills the scroll content with pooled item views, resets the selection to an Unknown placeholder,
 * slides the panel in and asks the runway canvas to show the character. Each pick goes through
 * SetSelected, which previews the item on the runway, reveals the bottom buttons on the first real
 * pick and broadcasts SelectionChanged. The OK handler hides the panel, recenters the runway and
 * plays a "new cloth" badge animation while a screenshot-mode request is pending. Inside a focus
 * transition it then applies the costume, hides the runway and dispatches Selected. The tween
 * chores are built once in OnRegistered and reused, and tutorial arrows follow the current town
 * tutorial step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace MT
{
    public class ClothSelectionCanvasController : Module
    {
        /// <summary>
        /// Dispatched once at the end of the OK flow, carrying the costume that was just applied to
        /// the character.
        /// </summary>
        public class Selected: MessageBase
        {
            public MT.Common.CostumeItem Item;
        }

        /// <summary>
        /// Dispatched on every SetSelected call, including the Unknown placeholder that Show sets;
        /// one instance is reused for every dispatch.
        /// </summary>
        public class SelectionChanged : MessageBase
        {
            public MT.Common.CostumeItem Item;
        }

        [SceneObject("UIRoot/CutsceneCanvas")]
        Canvas cutsceneCanvas;
        [Prefab("Town/ClothSelectionCanvas", "UIRoot/CutsceneCanvas", "ClothSelectionCanvas")]
        RectTransform canvasTr;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="CostumePanel")]
        RectTransform panelTr;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="CostumeFrame/Content")]
        RectTransform contentTr;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="BottomButtons")]
        RectTransform buttonsTr;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="Desc")]
        Text descText;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="BottomButtons/OkButton")]
        Button okButton;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="BottomButtons/OkButton/TutorialArrowAnchor")]
        Transform tutorialArrowAnchor;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="NewCloth/Image")]
        RectTransform newClothTr;
        [Prefab("Town/ClothSelectionCanvas", ChildPath="NewCloth/Image")]
        CanvasGroup newClothGraphic;

        /// <summary>
        /// Filled from EntityPool under contentTr; cleaned up before each refill and on unregister.
        /// </summary>
        List<CostumeItemView> itemViews = new List<CostumeItemView>();
        /// <summary>
        /// Set by the static Show and used by the runway ShowCall and by SetCostume; cleared at the
        /// end of the OK flow and on unregister.
        /// </summary>
        Character targetCharacter;
        SelectionChanged selectionChangedMsg = new SelectionChanged();

        /// <summary>
        /// Stays an Unknown item until the player picks a view; this is what SetCostume and
        /// Selected receive.
        /// </summary>
        CostumeItem selectedItem;

        [Managed]
        Chore showFrameChore;
        [Managed]
        Chore hideFrameChore;
        [Managed]
        Chore showButtonsChore;
        [Managed]
        Chore hideButtonsChore;
        [Managed]
        Chore showDescChore;
        [Managed]
        Chore hideDescChore;

        /// <summary>
        /// Guards Show and Hide against repeat calls, and blocks item picks and OK clicks while the
        /// panel is hidden.
        /// </summary>
        bool isVisible;
        /// <summary>
        /// Becomes true on the first real pick after Show and is reset only by Hide, so the buttons
        /// slide in once per showing.
        /// </summary>
        bool isButtonVisible;
        /// <summary>
        /// Arrows spawned by AddTutorial; a non-empty list stops the item-step arrows from being
        /// spawned a second time.
        /// </summary>
        List<GameObject> tutorialObjects = new List<GameObject>();

        public override void OnRegistered()
        {
            // The cutscene canvas is forced active for the setup below and restored to its
            // previous state at the end of this method.
            bool cutsceneCanvasActive = cutsceneCanvas.GetActiveSelf();
            if (cutsceneCanvasActive == false)
                cutsceneCanvas.SetActive(true);
            canvasTr.anchoredPosition = Vector2.zero;
            canvasTr.SetActive(false);
            newClothTr.SetActive(false);
            isVisible = false;
            isButtonVisible = false;
            okButton.SetActive(false);
            // AddTutorial runs when the slide-in ends, so the arrows are placed against the item
            // views at the panel's final position.
            Action showFXFunc = () => AddTutorial();
            // The off-screen X is 10 + safe-area x + panel width. For example, a safe-area x of 0
            // and a 400-wide panel slide it from 410 to -30 over 0.8 s. hideFrameChore uses the
            // same two points in reverse.
            showFrameChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = panelTr,
                AnchoredPositionFrom = new Vector3(10f + SafeAreaHelper.GetSafeArea().x + panelTr.rect.width, 0f),
                AnchoredPositionTo = new Vector3(-30f, 0f),
                Duration = 0.8f,
                FuncOnEnd = showFXFunc,
            });

            hideFrameChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = panelTr,
                AnchoredPositionFrom = new Vector3(-30f, 0f),
                AnchoredPositionTo = new Vector3(10f + SafeAreaHelper.GetSafeArea().x + panelTr.rect.width, 0f),
                Duration = 0.6f,
            });

            // The buttons rise 140 units into place. The OK button is activated when this slide
            // starts and deactivated only when the hide slide ends, so it stays clickable while
            // sliding out.
            showButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = buttonsTr,
                AnchoredPositionFrom = new Vector3(-365f, -140f),
                AnchoredPositionTo = new Vector3(-365f, 0f),
                Duration = 0.8f,
                FuncOnStart = () =>
                {
                    okButton.SetActive(true);
                },
            });

            hideButtonsChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.ExpoOut,
                RectTr = buttonsTr,
                AnchoredPositionFrom = new Vector3(-365f, 0f),
                AnchoredPositionTo = new Vector3(-365f, -140f),
                Duration = 0.6f,
                FuncOnEnd = () =>
                {
                    okButton.SetActive(false);
                },
            });

            // The description fades in with the panel and is faded out by SetSelected on the first
            // real pick.
            showDescChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoOut,
                Graphic = descText,
                AlphaFrom = 0f,
                AlphaTo = 1f,
                Duration = 0.6f,
            });

            hideDescChore = Chore.Create<TweenAnimation.Data>(TweenAnimation.Play, new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoOut,
                Graphic = descText,
                AlphaFrom = 1f,
                AlphaTo = 0f,
                Duration = 0.6f,
            });
            // Registers this module as a message receiver under canvasTr; OnUnregistering removes
            // the same registration.
            DispatcherNodeComponent.Register(canvasTr, this);
            cutsceneCanvas.SetActive(cutsceneCanvasActive);
        }

        public override void OnUnregistering()
        {
            targetCharacter = null;
            itemViews.Cleanup();
            tutorialObjects.Cleanup();
            DispatcherNodeComponent.Unregister(canvasTr, this);
        }

        [Handler(Local = true)]
        void Handler_Clicked(InputAssistant.Clicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);
        }

        [Handler("./OkButton", ChoreScheme.Single)]
        IEnumerator Handler_OkButton(InputAssistant.Clicked msg)
        {
            // Ignored once Hide has run, for example on a second tap while the panel is sliding
            // out.
            if (isVisible == false)
                yield break;

            Hide(false);
            RemoveTutorial();

            var moveRequest = new RunwayCanvasController.MoveRequest
            {
                TargetPosition = Vector2.zero,
                Interval = 0.2f,
                Easing = Easing.Equation.CubicOut,
            };
            // Waits for the runway canvas to reply after moving the character back to position
            // zero over 0.2 s.
            yield return WaitFor.Reply(moveRequest);

            ChoreSignalReply<RunwayCanvasController.ScreenshotModeReqeust> screenshotReq = null;
            const float CONT_BUTTON_HIDE_DELAY = 0.5f;
            const float INTERVAL = 0.4f;
            {
                {
                    // Started without waiting, so the badge animation runs while screenshot mode
                    // is pending; the reply is awaited after the animation.
                    screenshotReq = WaitFor.Reply(new RunwayCanvasController.ScreenshotModeReqeust
                    {
                        ShareText = I18N.GetText("desc_newCostumeScreenshotShareDesc"),
                        ExitButtonText = I18N.GetText("btn_continue2"),
                    });

                    newClothTr.SetActive(true);
                    newClothGraphic.alpha = 1;
                    new RunwayCanvasController.FxPlayCall().Dispatch();

                    SoundModule.PlaySound("QuestReward_Jingle");

                    // The badge scales from 3x to 1x over 0.4 s with BackOut easing. LerpUnclamped
                    // lets it overshoot below 1x. It then holds for 0.5 s and shrinks toward 0.5x
                    // while fading over another 0.4 s, so the sequence takes about 1.3 s.
                    var easeIn = TimeTracker.Create(INTERVAL);
                    while (easeIn.IsIntervalOver == false)
                    {
                        float t = Easing.BackOut(easeIn.IntervalRate01);
                        newClothTr.localScale = Vector3.LerpUnclamped(Vector3.one * 3f, Vector3.one, t);
                        yield return WaitFor.Update();
                    }
                    newClothTr.localScale = Vector3.one;
                    yield return WaitFor.Seconds(CONT_BUTTON_HIDE_DELAY);

                    var easeOut = TimeTracker.Create(INTERVAL);
                    while (easeOut.IsIntervalOver == false)
                    {
                        float t = Easing.BackOut(easeOut.IntervalRate01);
                        newClothTr.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 0.5f, t);
                        newClothGraphic.alpha = 1 - t;
                        yield return WaitFor.Update();
                    }
                    // Scale is reset to 1 before deactivating, so the next run starts from a known
                    // state.
                    newClothTr.localScale = Vector3.one;
                    newClothTr.SetActive(false);
                }
            }
            // Waits only if the player has not already left screenshot mode during the animation.
            if (screenshotReq.IsTriggered == false)
                yield return screenshotReq;

            // Runs as the focus transition's callback. targetCharacter is cleared only after
            // SetCostume has used it, and canvasTr is deactivated here rather than in Hide.
            Action setMessageEnd = delegate
            {
                targetCharacter.SetCostume(selectedItem);
                var hiRequest = new RunwayCanvasController.HideCall
                {
                    Immediately = true,
                };
                hiRequest.Dispatch();

                new ClothSelectionCanvasController.Selected
                {
                    Item = selectedItem,
                }.Dispatch();

                targetCharacter = null;

                canvasTr.SetActive(false);
            };
            yield return TransitionManager.PlayTransition(TransitionType.Focus, setMessageEnd);
        }

        [Handler]
        void Handler(CostumeItemView.Selected msg)
        {
            // Picks that arrive while the panel is hidden are dropped.
            if (isVisible == false)
                return;

            SetSelected(msg.View.Item);

            // During the item-select step, the first pick ends the step. RemoveTutorial then
            // re-runs AddTutorial, which places the OK-button arrow if the step has moved on to
            // confirm.
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectClothes)
            {
                RemoveTutorial();
            }
        }

        /// <summary>
        /// Does nothing when the module is not registered. The items are spawned and the selection
        /// reset to Unknown before Show runs, so the buttons stay hidden and the description stays
        /// visible until a real pick.
        /// </summary>
        public static void Show(Character targetCharacter, List<MT.Common.CostumeItem> items)
        {
            var module = GameSystem.FindModule<ClothSelectionCanvasController>();
            if (module == null)
                return;

            module.targetCharacter = targetCharacter;

            module.AddCostumeItems(items);
            // With this Unknown placeholder, SetSelected skips the runway preview and the button
            // reveal but still dispatches SelectionChanged.
            module.SetSelected(new CostumeItem(CostumeItemType.Unknown, null));
            module.Show(false);
        }

        void AddCostumeItems(List<MT.Common.CostumeItem> items)
        {
            itemViews.Cleanup();

            foreach (var item in items)
            {
                // Each view is spawned under contentTr in the Collected state.
                var view = EntityPool<CostumeItemView>.Spawn(contentTr, item, CostumeState.Collected);
                view.Receiver = this;
                itemViews.Add(view);
            }
        }

        void Show(bool immediately)
        {
            // Returning early here also keeps the runway ShowCall from being sent twice.
            if (isVisible)
                return;

            isVisible = true;

            SoundModule.PlaySound("RunwayOpen");

            canvasTr.SetAsLastSibling();

            // Pending hide tweens are cancelled so they do not fight the show tweens on the same
            // transforms.
            hideFrameChore.Cancel();
            hideButtonsChore.Cancel();

            canvasTr.SetActive(true);

            // The immediate path snaps the panel and the description alpha to their shown values.
            // It calls AddTutorial directly because no tween end will call it.
            if (immediately)
            {
                panelTr.anchoredPosition = new Vector2(-30f, 0f);
                descText.color = descText.color.OverrideAlpha(1f);
                AddTutorial();
            }
            else
            {
                showFrameChore.Execute();
                showDescChore.Execute();
            }

            new RunwayCanvasController.ShowCall
            {
                // Reads targetCharacter, so the static Show must set it before calling this.
                CharacterId = targetCharacter.CharacterId,
                RunwayPosition = -340f,
                Immediately = false,
            }.Dispatch();
        }

        void Hide(bool immediately)
        {
            // Hide leaves canvasTr active; the OK flow deactivates it after its transition.
            if (isVisible == false)
                return;

            isVisible = false;
            // Reset so the next showing reveals the buttons again on its first real pick.
            isButtonVisible = false;

            SoundModule.PlaySound("RunwayClose");

            showFrameChore.Cancel();
            showButtonsChore.Cancel();

            if (immediately)
            {
                // Snaps to the same off-screen values the hide tweens end at; the description
                // alpha is left as it is.
                panelTr.anchoredPosition = new Vector2(10f + SafeAreaHelper.GetSafeArea().x + panelTr.rect.width, 0f);
                buttonsTr.anchoredPosition = new Vector2(-365f, -140f);
                okButton.SetActive(false);
            }
            else
            {
                hideFrameChore.Execute();
                hideButtonsChore.Execute();
            }
        }

        void SetSelected(CostumeItem costumeItem)
        {
            // Unknown items are not previewed on the runway.
            if (costumeItem.ItemType != CostumeItemType.Unknown)
            {
                new RunwayCanvasController.SetCall
                {
                    Item = costumeItem,
                }.Dispatch();
            }

            // Only the first real pick after Show cancels the description fade-in, fades it out
            // and slides the buttons in; later picks only update the preview.
            if (isButtonVisible == false && costumeItem.ItemType != CostumeItemType.Unknown)
            {
                showDescChore.Cancel();
                hideDescChore.Execute();

                showButtonsChore.Execute();
                isButtonVisible = true;
            }

            selectedItem = costumeItem;

            // The same message instance is changed on every call.
            selectionChangedMsg.Item = costumeItem;
            selectionChangedMsg.Dispatch();
        }


        void AddTutorial()
        {

            // Spawns one arrow for each direct child of contentTr. GetComponentsInChildren also
            // returns contentTr and any deeper children, which the parent check skips. Each arrow
            // is turned 90 degrees and placed 0.45 world units below its item.
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectClothes) // 복장 선택하기
            {
                if (0 < tutorialObjects.Count)
                    return;

                var transforms = contentTr.GetComponentsInChildren<Transform>();
                foreach (var one in transforms)
                {
                    if (one.parent != contentTr.transform)
                        continue;

                    var arrowObj = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/CutsceneCanvas", "Arrow");
                    arrowObj.transform.rotation = Quaternion.identity;
                    arrowObj.transform.Rotate(Vector3.forward, 90);
                    arrowObj.transform.position = one.position + new Vector3(0, -0.45f, 0);
                    arrowObj.SetActive(true);
                    tutorialObjects.Add(arrowObj);
                }
                return;
            }

            // The confirm step places a single arrow at the OK button's anchor, without the count
            // guard used in the item step.
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectClothesConfirm)
            {
                var arrowObj = PrefabPool.Spawn("UI/TutorialArrow", "UIRoot/CutsceneCanvas/OkButton", "Arrow");
                arrowObj.transform.rotation = Quaternion.identity;
                arrowObj.transform.position = tutorialArrowAnchor.position;
                arrowObj.SetActive(true);
                tutorialObjects.Add(arrowObj);
            }
        }


        void RemoveTutorial()
        {
            // The tracking event is sent only in the confirm step.
            if (TownTutorial.GetCurrentKind() == TownTutorial.Kind.SelectClothesConfirm)
            {
                MeldeDorModule.TrackingEvent("05_TUTORIAL COMPLETE");
            }
            
            // Done is dispatched whatever the current step is. The arrows are then cleared and
            // AddTutorial re-run, so any new arrows match the step current at that point.
            var tutemsg = new TownTutorial.Done();
            tutemsg.Dispatch();
            
            tutorialObjects.Cleanup();
            AddTutorial();
        }        
    }
}
