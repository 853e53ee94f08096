/*
 * Routes pointer input on the town panel to camera control and to click targets, and manages a set
 * of town UI modules. Registration adds the child UI modules and shows the town canvas;
 * unregistration hides the canvas and removes the modules in reverse order. Scroll, pointer down
 * and pointer up drive zooming and panning through the camera controller. A click is first checked
 * for being a drag. It then either switches or releases a traced character, resets zoom on a
 * double tap, or is tested against portal arrows, characters and props in that order. Two block
 * checks gate this input, and selection results leave as messages.
 */
using DG.Tweening;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MT
{
    public class TownCanvasController : Module
    {
        #region Inner Class
        /// <summary>
        /// Dispatched when a click lands on a character; carries the character found under the
        /// pointer.
        /// </summary>
        public class CharacterSelectionStarted : MessageBase
        {
            public Character TargetCharacter;
        }

        /// <summary>
        /// Dispatched when a click made while tracing a character hits no character, right after
        /// tracing is stopped.
        /// </summary>
        public class CharacterSelectionEnded : MessageBase { }
        #endregion

        #region Private Fields

        [Injection] TownCameraController cameraController;
        [Injection] TownModule           townModule;
        [Injection] TownPortalModule     townPortalModule;
        [Injection] CharacterViewModule  characterViewModule;
        [Injection] TownInteraction      townInteraction;

        /// <summary>
        /// Scene objects resolved by path; camera2D turns screen points into town-world points, and
        /// cameraUI is used to hit-test portal arrows on the canvas.
        /// </summary>
        [SceneObject("UIRoot/TownCanvas")]  RectTransform canvasTr;
        [SceneObject("2DRoot/Camera")]      Camera        camera2D;
        [SceneObject("UIRoot/Camera")]      Camera        cameraUI;

        /// <summary>
        /// Largest distance in screen pixels between press and release that still counts as a
        /// click; a press at (0,0) released at (20,25) is about 32 away, so it is ignored as a
        /// drag.
        /// </summary>
        const float DRAG_DETECTION_FACTOR = 30;
        /// <summary>
        /// Multiplier from wheel scroll delta to camera size change.
        /// </summary>
        const float WHEEL_SCROLL_SPEED = 0.03f;

        /// <summary>
        /// Set through SetBlockStatus; blocks clicks and camera control together with the camera
        /// controller's own block.
        /// </summary>
        bool blockCanvasControl = false;
        #endregion

        #region Public Methods
        /// <summary>
        /// Child UI modules are registered before the canvas is activated.
        /// </summary>
        public override void OnRegistered()
        {
            GameSystem.RegisterModule(new PlayerStatus(), ModulePriority.Default);
            GameSystem.RegisterModule(new TownMenu(), ModulePriority.Default);
            GameSystem.RegisterModule(new WardrobeCanvasController(), ModulePriority.Default);
            GameSystem.RegisterModule(new TownStoryDialogV2(), ModulePriority.Default);
            GameSystem.RegisterModule(new MailBoxDialog(), ModulePriority.Default);
            GameSystem.RegisterModule(new GameSettingDialog(), ModulePriority.Default);
            GameSystem.RegisterModule(new ChapterClearDialog(), ModulePriority.Default);
            GameSystem.RegisterModule(new BGMPlayerCanvasController(), ModulePriority.Default);

            canvasTr.SetActive(true);
        }

        /// <summary>
        /// Hides the canvas first, then unregisters the modules in the reverse of their
        /// registration order.
        /// </summary>
        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);

            GameSystem.UnregisterModule<BGMPlayerCanvasController>();
            GameSystem.UnregisterModule<ChapterClearDialog>();
            GameSystem.UnregisterModule<GameSettingDialog>();
            GameSystem.UnregisterModule<MailBoxDialog>();
            GameSystem.UnregisterModule<TownStoryDialogV2>();
            GameSystem.UnregisterModule<WardrobeCanvasController>();
            GameSystem.UnregisterModule<TownMenu>();
            GameSystem.UnregisterModule<PlayerStatus>();
        }
        #endregion

        #region Private Methods
        #region Handler
        [Handler("TownCanvas/TownPanel")]
        void Handler_Scroll(InputAssistant.Scrolled msg)
        {
            if (IsCameraControlBlocked())
                return;

            // The delta is negated before scaling, so a scroll delta y of 10 passes -0.3 to
            // ChangeCameraSize.
            var value = -(msg.Data.scrollDelta.y * WHEEL_SCROLL_SPEED);
            cameraController.ChangeCameraSize(value);
        }

        [Handler("TownCanvas/TownPanel")]
        void Handler_Click(InputAssistant.PointerClicked msg)
        {
            // A release more than DRAG_DETECTION_FACTOR pixels from its press is the end of a
            // drag, not a click.
            if (DRAG_DETECTION_FACTOR < (msg.Data.pressPosition - msg.Data.position).magnitude)
                return;

            // This runs before the block checks, so while tracing, a click can switch to another
            // character or release the current one even when control is blocked.
            if (cameraController.CurrentState == TownCameraController.State.Trace)
            {
                // 캐릭터 클릭 진행
                var isClickCharacter = CheckAndProcessCharacterClicked(msg.Data.position);
                if (!isClickCharacter)
                {
                    // 캐릭터 추적도중 캐릭터 클릭이 실패한 경우 기존 캐릭터 Release 처리
                    cameraController.StopTraceTargetObject(false);
                    new CharacterSelectionEnded().Dispatch();
                }

                return;
            }

            // 이 아래부터는 조작 제한에 걸리는 이벤트
            if (IsControlBlocked())
                return;

            // On touch devices a double tap is a single finger with a tapCount of 2 or more; on
            // desktop the event's clickCount is used.
            var isMobileMultiClick = Input.touchCount == 1 && 2 <= Input.touches[0].tapCount;
            var isDesktopDoubleClick = 2 <= msg.Data.clickCount;
            if (isDesktopDoubleClick || isMobileMultiClick)
            {
                // 카메라 조작 막힌 경우라면 포인터 더블 클릭, 터치 더블 클릭 무시
                if (IsCameraControlBlocked())
                    return;

                // A double click or tap only resets zoom and consumes the click, so portals,
                // characters and props are not tested.
                cameraController.RestoreInitialZoom();

                return;
            }

            // 클릭 우선 순위 0순위, 포탈 UI
            if (CheckAndProcessPortalClicked(msg.Data.position))
                return;

            // 클릭 우선 순위 1순위, 캐릭터
            if (CheckAndProcessCharacterClicked(msg.Data.position))
                return;

            // 클릭 우선 순위 2순위, 프랍
            if (CheckAndProcessPropClicked(msg.Data.position))
                return;
        }

        [Handler("TownCanvas/TownPanel")]
        void Handler_PointerDown(InputAssistant.PointerDown msg)
        {
            // 여기는 드래그 관련 로직이므로 조작 제한이 걸린 경우 무시
            if (IsCameraControlBlocked())
                return;

            // 에디터의 경우 마우스 우클릭 이벤트 무시
            if (Application.isEditor)
            {
                // In the editor only the left button pans, and panning starts from the mouse's
                // world position.
                if (msg.Data.button != PointerEventData.InputButton.Left)
                    return;

                var mouseWorldPos = camera2D.ScreenToWorldPoint(Input.mousePosition);
                cameraController.StartPanCamera(mouseWorldPos);
            }
            else
            {
                // On devices panning starts without a position; a second touch also starts pinch
                // zoom.
                cameraController.StartPanCamera();

                // 터치 2개 이상일 경우 핀치 인 / 아웃 시작
                if (2 <= Input.touchCount)
                    cameraController.StartPinchZoom();
            }
        }

        [Handler("TownCanvas/TownPanel")]
        void Handler_PointerUp(InputAssistant.PointerUp msg)
        {
            // Pointer up does nothing unless the camera is in the UserControl state.
            if (cameraController.CurrentState != TownCameraController.State.UserControl)
                return;

            // 에디터의 경우 마우스 우클릭 이벤트 무시
            if (Application.isEditor && msg.Data.button != PointerEventData.InputButton.Left)
                return;

            // Passes true on devices and false in the editor.
            cameraController.EndPanCamera(!Application.isEditor);
        }
        #endregion

        #region Debug
        /// <summary>
        /// Closes the debug menu before dispatching the app exit call.
        /// </summary>
        [DevCommand("MT TOWN", "타이틀 화면으로 이동")]
        void GoToTitle()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();
            new AppStateModule.ExitCall().Dispatch();
        }

        /// <summary>
        /// Clears the prop change history, saves it, then reloads the current region's scene.
        /// </summary>
        [DevCommand("MT Progress", "프랍 변경 초기화")]
        void InitPropChangeHistory()
        {
            StoryStorage.PropChangeHistory.Clear();
            StorageModule.Save<StoryStorage>();
            townModule.LoadScene(townModule.GetCurrentRegionId());
        }
        #endregion

        /// <summary>
        /// Static entry point that looks up the registered instance and sets its block flag, so the
        /// module must be registered first.
        /// </summary>
        public static void SetBlockStatus(bool status)
        {
            var module = GameSystem.FindModule<TownCanvasController>();
            module.blockCanvasControl = status;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Tests each portal indicator's child named "Arrow" against the screen point using the UI
        /// camera. The first indicator that contains the point gets click sound, haptic and a
        /// PortalIndicatorClicked message, and the method returns true. An empty list or no hit
        /// returns false.
        /// </summary>
        bool CheckAndProcessPortalClicked(Vector2 screenPoint)
        {
            var list = townPortalModule.GetIndicatorList();
            foreach (var tr in list)
            {
                var arrow = tr.FindChildByName<RectTransform>("Arrow");
                var isPointInArrow = RectTransformUtility.RectangleContainsScreenPoint(arrow, screenPoint, cameraUI);
                if (isPointInArrow == false)
                    continue;

                // 사운드 재생 및 햅틱 발동
                SoundModule.PlaySound("ButtonClick");
                HapticModule.TriggerHaptic(HapticType.UI);

                new TownPortalModule.PortalIndicatorClicked { Tr = tr }.Dispatch();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts the point to world space with the 2D camera and asks the character view module
        /// for a character containing it; a hit gives haptic feedback only, with no sound.
        /// </summary>
        bool CheckAndProcessCharacterClicked(Vector2 screenPoint)
        {
            var worldPoint = camera2D.ScreenToWorldPoint(screenPoint);
            var character  = characterViewModule.FindCharacterByContainedPoint(worldPoint);
            if (character == null)
                return false;

            // 캐릭터 선택 시 햅틱 발동
            HapticModule.TriggerHaptic(HapticType.UI);

            new CharacterSelectionStarted { TargetCharacter = character }.Dispatch();

            return true;
        }

        /// <summary>
        /// Walks every 2D hit at the click's world point and skips colliders without a Prop. The
        /// first prop with an active interaction id for the current region and map decides the
        /// result, even if starting it fails, so later hits are not tried.
        /// </summary>
        bool CheckAndProcessPropClicked(Vector2 screenPoint)
        {
            var worldPoint = camera2D.ScreenToWorldPoint(screenPoint);
            var hitArray = Physics2D.RaycastAll(worldPoint, Vector3.back);
            foreach (var hit in hitArray)
            {
                var prop = hit.collider.GetComponent<Prop>();
                if (prop == null)
                    continue;

                var townInteractionId = prop.FindActivePropInteractionId(townModule.GetCurrentRegionId(), townModule.GetCurrentMap());
                if (townInteractionId.IsNullOrEmpty() == false)
                    return ProcessInteractionPropClicked(prop, townInteractionId);
            }

            return false;
        }

        /// <summary>
        /// Sound, haptic and the bounce animation play only when the interaction actually started.
        /// </summary>
        bool ProcessInteractionPropClicked(Prop prop, string townInteractionId)
        {
            var result = StartTownInteraction(townInteractionId);
            if (result)
            {
                SoundModule.PlaySound("ButtonClick");
                HapticModule.TriggerHaptic(HapticType.UI);

                prop.PlayBounceAnimation();
            }

            return result;
        }

        /// <summary>
        /// Unknown interaction ids log a warning and return false; otherwise the result of
        /// PlayRandom is returned.
        /// </summary>
        bool StartTownInteraction(string townInteractionId)
        {
            if (GameDB.TownInteractionTable.IdMap.ContainsKey(townInteractionId) == false)
            {
                Debug.LogWarning("존재하지 않는 프랍 인터렉션입니다. ID: " + townInteractionId);
                return false;
            }

            return townInteraction.PlayRandom(townInteractionId);
        }

        bool IsControlBlocked()
        {
            return blockCanvasControl || cameraController.IsControlBlocked();
        }

        /// <summary>
        /// Fixed-camera regions also block camera control, which stops zoom, pan and double-tap
        /// reset there while portal, character and prop clicks still work.
        /// </summary>
        bool IsCameraControlBlocked()
        {
            return IsControlBlocked() || townModule.IsFixedCameraRegion();
        }
        #endregion
    }
}
