/*
 * Runs a world-map overlay on top of a 2D town scene. Show zooms the camera out, fades the town
 * floor and prop layers out, fades the map sprite and the region icons in, and opens region
 * selection; Hide reverses each step and restores the town camera. Region icons and their touch
 * areas are spawned from the region table, and each row's normalized offsets are mapped onto the
 * map sprite's bounds, then to screen and canvas units. Every camera change goes through
 * ChangeCameraSetting, which refits the map and moves the icons again. A click either shows a
 * locked-region dialog or runs SwitchRegion, which moves the indicator, loads the scene and
 * updates the camera before the map hides. The regionSelectable gate, the current region id and
 * icon offset, and the scale and offset factors are shared by these coroutines.
 */
using Melvezo;
using MT.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class WorldMapModule : Module
    {
        #region Messages

        /// <summary>
        /// Dispatched at the very start of Show, before any sound or animation.
        /// </summary>
        public class WorldMapOpened : MessageBase { }
        /// <summary>
        /// Dispatched last in Hide, after the map object is deactivated and the audio snapshot is
        /// restored.
        /// </summary>
        public class WorldMapClosed : MessageBase { }
        /// <summary>
        /// Dispatched when a clicked icon's region fails IsSelectableRegion; RegionId is the
        /// clicked icon's GameObject name.
        /// </summary>
        public class UnselectableRegionClicked : MessageBase
        {
            public string RegionId;
        }
        /// <summary>
        /// A single reused instance of this is dispatched by UpdateRegion with the previous and new
        /// current region ids, before currentRegionId changes.
        /// </summary>
        public class RegionUpdating : MessageBase
        {
            public string Before;
            public string After;
        }

        #endregion

        #region Modules
        [Injection]
        private TownModule townModule;
        [Injection]
        private TownPortalModule townPortalModule;
        #endregion

        #region SceneObjects
        [SceneObject("2DRoot/Camera")]
        private Camera camera;
        [SceneObject("UIRoot/TownCanvas")]
        private Canvas townCanvas;
        [SceneObject("2DRoot/FloorView")]
        private GameObject floorView;
        [SceneObject("2DRoot/UnderPropView")]
        private GameObject underPropView;
        [SceneObject("2DRoot/PropView")]
        private GameObject propView;
        [SceneObject("UIRoot/TownCanvas/TownPanel/RegionIcons")]
        CanvasGroup regionIconsCanvasGroup;
        [SceneObject("UIRoot/TownCanvas/TownPanel/MapGuide")]
        RectTransform mapGuideTr;
        #endregion

        #region GamgeObjects
        [GameObject("2DRoot", "WorldMap")]
        private GameObject worldMap;
        [GameObject("2DRoot", "WorldMap")]
        private SpriteRenderer worldMapRenderer;
        #endregion

        private const string REGION_ICON_PREFAB_PATH = "Town/RegionIcon";
        private const string REGION_ICON_PARENT_PATH = "UIRoot/TownCanvas/TownPanel/RegionIcons";
        private const string REGION_ICON_DEFAULT_BG_PATH = "UI/World/region_name_bg_01";
        private const string REGION_ICON_HIGHLIGHT_BG_PATH = "UI/World/region_name_bg_02";
        private const string REGION_INDICATOR_PREFAB_PATH = "Town/RegionIndicator";

        /// <summary>
        /// Each icon object is spawned with its region id as its name, and the click handler and
        /// TransferHereMarkAnimation look regions up by that name.
        /// </summary>
        private List<Transform> regionIcons = new List<Transform>();

        /// <summary>
        /// Marker kept REGION_INDICATOR_OFFSET_Y canvas units above the current region's icon.
        /// </summary>
        private RectTransform regionIndicator;
        private string currentRegionId;
        /// <summary>
        /// Normalized position of the current region's icon on the map sprite, where (0.5, 0.5) is
        /// the sprite center. FitToScreen, the indicator and CalcTargetCameraPosition all read it.
        /// </summary>
        private Vector2 currentRegionIconOffset = new Vector2();

        /// <summary>
        /// Scale the map starts from when Show begins and ends at when Hide finishes;
        /// SetWorldMapVisible tweens worldMapScaleFactor between this value and 1.
        /// </summary>
        private const float MAX_WORLD_MAP_SCALE_FACTOR = 2.5f;
        private float worldMapScaleFactor = 1.0f;
        /// <summary>
        /// At 0 the map is centered on the camera. At 1 FitToScreen shifts it by the negated icon
        /// offset, so the current region's icon sits at the camera position.
        /// </summary>
        private float worldMapOffsetFactor = 0.0f;

        /// <summary>
        /// The town camera's size and position are saved by Show and restored by Hide. UpdateRegion
        /// replaces them, so after a region switch Hide zooms into the new region's view.
        /// </summary>
        private float originalCameraSize;
        private Vector3 originalCameraPosition;

        private const float ZOOM_OUT_CAMERA_SIZE = 80.0f;
        private const float REGION_INDICATOR_OFFSET_Y = 70.0f;
        private const float REGION_INDICATOR_TRNASFER_DURATION = 1.4f;

        private const float SHOW_AND_HIDE_DURATION = 0.5f;
        /// <summary>
        /// A requested camera size whose absolute value is below this counts as zero in
        /// SwitchRegion, which selects the initial camera settings.
        /// </summary>
        private const float FLOAT_TOLELANCE = 0.00001f;
        
        private RegionUpdating regionUpdatingMsg = new RegionUpdating();

        /// <summary>
        /// Input gate. Both handlers ignore input while it is false and clear it before they start
        /// work, so a second click or back key during an animation is dropped. Show sets it at its
        /// end unless blockRegionSelect is set, and ProcessLockedRegionClicked sets it after the
        /// dialog closes.
        /// </summary>
        private bool regionSelectable;

        #region Chores
        [Managed]
        private Chore worldMapChore;
        [Managed]
        private Chore worldMapAlphaChore;
        [Managed]
        private Chore regionMapChore;
        [Managed]
        private Chore cameraChore;
        [Managed]
        private Chore regionIconChore;
        [Managed]
        private Chore mapGuideChore;
        #endregion

        /// <summary>
        /// The map starts behind other sprites with sorting order -1 and inactive, so
        /// IsWorldMapOpened reports it as closed until Show runs.
        /// </summary>
        public override void OnRegistered()
        {
            Initialize();
            worldMapRenderer.sortingOrder = -1;
            worldMap.SetActive(false);
        }

        /// <summary>
        /// Releases any icons and indicator still registered when the module goes away.
        /// </summary>
        public override void OnUnregistering()
        {
            UnregisterRegionIcons();
        }

        #region Dev
        [DevCommand("MT TOWN", "월드맵 열기")]
        private void Dev_OpenWorldMap()
        {
            Chore.Execute(Show());
        }

        [DevCommand("MT Progress", "모든 지역 해금")]
        private void Dev_UnlockAllRegion()
        {
            // Adds the id of every region that is not yet unlocked to the unlocked list, saves the
            // story storage once, then asks the town menu to refresh its visibility.
            foreach (RegionRow row in GameDB.RegionTable.Rows)
            {
                if (StoryStorage.CheckRegionUnlocked(row.Id) == false)
                {
                    StoryStorage.UnlockedEpisodes.Add(row.Id);
                }
            }

            StorageModule.Save<StoryStorage>();

            new TownMenu.RefreshMenuVisibleCall().Dispatch();
        }

        [DevCommand("MT TOWN", "월드맵 터치 영역 보기 토글")]
        private void Dev_TouchAreaToggle()
        {
            foreach (var iconTr in regionIcons)
            {
                var touchArea = iconTr.FindChildByName<Image>("TouchArea");
                // Switches each touch area between invisible and translucent red, so the hit
                // rectangles computed in RegisterRegionIcons can be seen.
                if (touchArea.color.a.Approximately(0.0f))
                {
                    touchArea.color = new Color(1.0f, 0.0f, 0.0f, 0.25f);
                }
                else
                {
                    touchArea.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                }
            }
        }
        #endregion

        #region Handler
        /// <summary>
        /// The click sound plays before the gate check, so even ignored clicks give feedback.
        /// </summary>
        [Handler("TownCanvas/RegionIcon", ChoreScheme.SingleManaged)]
        private IEnumerator Handler_RegionIcon(InputAssistant.Clicked msg)
        {
            // Sound
            SoundModule.PlaySound("ButtonClick");

            if (regionSelectable == false)
            {
                yield break;
            }
            regionSelectable = false;

            // The icon's object name is its region id, as set through instanceName in
            // RegisterRegionIcons.
            string regionId = msg.GameObject.name;

            if (IsSelectableRegion(regionId) == false)
            {
                new UnselectableRegionClicked{ RegionId = regionId }.Dispatch();
                yield break;
            }

            // An unlocked region leads to a region switch and Hide. A locked region shows a dialog
            // and leaves the map open.
            if (StoryStorage.CheckRegionUnlocked(regionId))
            {
                yield return ProcessUnlockedRegionClicked(regionId);
            }
            else
            {
                yield return ProcessLockedRegionClicked();
            }
        }

        /// <summary>
        /// The back key closes the map only while selection is open, so it is ignored during Show's
        /// animation and while a region switch runs.
        /// </summary>
        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(BackKeyModule.HideWorldMapCall call)
        {
            if (regionSelectable == false)
            {
                yield break;
            }
            regionSelectable = false;

            yield return Hide();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// keepExternalState leaves the status bar, the menu, the character state and the town
        /// canvas block unchanged. blockRegionSelect keeps selection closed and skips the map guide
        /// slide-in; ChangeTo uses it.
        /// </summary>
        public IEnumerator Show(bool keepExternalState = false, bool blockRegionSelect = false)
        {
            new WorldMapOpened().Dispatch();

            SoundModule.PlaySound("WorldMapOpen");
            SoundModule.SwitchAudioSnapshot("Snapshot_Filter");
            SoundModule.PlaySound("WorldMapAmbience");

            if (keepExternalState == false)
            {
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
                new TownMenu.SetVisibleCall { Tag = this.ToString(), VisibleStatus = MenuType.None, ChangeEnable = true }.Dispatch();
                new CharacterViewModule.SetCharactersStateCall { State = Character.State.Pause }.Dispatch();
                TownCanvasController.SetBlockStatus(true);
            }

            // Saved before any zoom so that Hide can return to these values.
            originalCameraSize = camera.orthographicSize;
            originalCameraPosition = camera.transform.localPosition;

            // Icons must be registered before cameraChore is built, because registration sets
            // currentRegionIconOffset, which CalcTargetCameraPosition reads to center the
            // zoomed-out camera on the current region.
            RegisterRegionIcons();
            worldMap.SetActive(true);
            worldMapChore = Chore.Create(SetWorldMapVisible(true));
            // The three town layers fade from 1 to 0 alpha over the same duration as the map
            // fade-in.
            regionMapChore = TweenAnimation.CreateChore(new List<TweenAnimation.Data>() {
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadOut,
                    GameObject = floorView,
                    AlphaFrom = 1.0f,
                    AlphaTo = 0.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                },

                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadOut,
                    GameObject = underPropView,
                    AlphaFrom = 1.0f,
                    AlphaTo = 0.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                },

                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadOut,
                    GameObject = propView,
                    AlphaFrom = 1.0f,
                    AlphaTo = 0.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                }
            });
            regionIconChore = TweenAnimation.CreateChore(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoIn,
                CanvasGroup = regionIconsCanvasGroup,
                AlphaFrom = 0.0f,
                AlphaTo = 1.0f,
                Duration = SHOW_AND_HIDE_DURATION,
            });

            // The guide slides from one own height above its anchor down to the anchor during the
            // second half of the show duration. It is activated only when the tween starts.
            mapGuideChore = TweenAnimation.CreateChore(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.QuadOut,
                RectTr = mapGuideTr,
                AnchoredPositionFrom = new Vector3(0, mapGuideTr.sizeDelta.y, 0),
                AnchoredPositionTo = Vector3.zero,
                Duration = SHOW_AND_HIDE_DURATION / 2,
                Delay = SHOW_AND_HIDE_DURATION / 2,
                FuncOnStart = () => mapGuideTr.SetActive(true),
            });

            // Zooms from the saved town size to ZOOM_OUT_CAMERA_SIZE and moves toward the position
            // CalcTargetCameraPosition returns for that size. Each frame relays the map and the
            // icons.
            cameraChore = Chore.Create(ZoomCamera(originalCameraSize, ZOOM_OUT_CAMERA_SIZE, originalCameraPosition, CalcTargetCameraPosition(ZOOM_OUT_CAMERA_SIZE)));

            new CharacterViewModule.SetCharacterVisibleCall { Status = false, Duration = SHOW_AND_HIDE_DURATION }.Dispatch();

            // Show does not wait on these chores. It waits a fixed SHOW_AND_HIDE_DURATION below.
            worldMapChore.Execute();
            regionMapChore.Execute();
            regionIconChore.Execute();
            cameraChore.Execute();

            //mapGuideChore은 아직 클릭이 호출되지 않도록 하여 우선 실행시키지 않음.
            if (blockRegionSelect == false)
            {
                mapGuideChore.Execute();
            }

            yield return WaitFor.GameSeconds(SHOW_AND_HIDE_DURATION);
            // Once the fade is done, the map sprite draws above others; Hide drops it back to -1
            // before fading.
            worldMapRenderer.sortingOrder = 10000;
            regionSelectable = !blockRegionSelect;
        }

        /// <summary>
        /// Mirrors Show. It fades the town layers back in, fades the icons and map out, zooms back
        /// to the saved camera, and only after the wait releases icons and restores external state.
        /// </summary>
        public IEnumerator Hide(bool keepExternalState = false)
        {
            SoundModule.StopSound("WorldMapAmbience");
            SoundModule.PlaySound("WorldMapClose");

            worldMapRenderer.sortingOrder = -1;

            worldMapChore = Chore.Create(SetWorldMapVisible(false));
            regionMapChore = TweenAnimation.CreateChore(new List<TweenAnimation.Data>() {
                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadIn,
                    GameObject = floorView,
                    AlphaFrom = 0.0f,
                    AlphaTo = 1.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                },

                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadIn,
                    GameObject = underPropView,
                    AlphaFrom = 0.0f,
                    AlphaTo = 1.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                },

                new TweenAnimation.Data()
                {
                    AnimType = TweenAnimation.AnimationType.Alpha,
                    EasingFunc = Easing.QuadIn,
                    GameObject = propView,
                    AlphaFrom = 0.0f,
                    AlphaTo = 1.0f,
                    Duration = SHOW_AND_HIDE_DURATION,
                }
            });
            regionIconChore = TweenAnimation.CreateChore(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoOut,
                CanvasGroup = regionIconsCanvasGroup,
                AlphaFrom = 1.0f,
                AlphaTo = 0.0f,
                Duration = SHOW_AND_HIDE_DURATION,
            });

            mapGuideChore = TweenAnimation.CreateChore(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.AnchoredPosition,
                EasingFunc = Easing.QuadIn,
                RectTr = mapGuideTr,
                AnchoredPositionFrom = Vector3.zero,
                AnchoredPositionTo = new Vector3(0, mapGuideTr.sizeDelta.y, 0),
                Duration = SHOW_AND_HIDE_DURATION / 2,
                FuncOnEnd = ()=>
                {
                    mapGuideTr.SetActive(false);
                    mapGuideTr.anchoredPosition3D = Vector3.zero;
                }
            });

            // Starts from the camera's current position rather than a saved one, because
            // UpdateRegion may have moved it. It ends at originalCameraPosition, which a region
            // switch may have replaced.
            cameraChore = Chore.Create(ZoomCamera(ZOOM_OUT_CAMERA_SIZE, originalCameraSize, camera.transform.localPosition, originalCameraPosition));

            new CharacterViewModule.SetCharacterVisibleCall { Status = true, Duration = SHOW_AND_HIDE_DURATION }.Dispatch();

            worldMapChore.Execute();
            regionMapChore.Execute();
            regionIconChore.Execute();
            cameraChore.Execute();
            
            // The guide slides out only if it was shown, which is not the case when Show ran with
            // blockRegionSelect.
            if (mapGuideTr.GetActiveSelf())
            {
                mapGuideChore.Execute();
            }

            yield return WaitFor.GameSeconds(SHOW_AND_HIDE_DURATION);

            // Factors go back to 1 and 0 so that any FitToScreen call before the next Show's tween
            // lays the map out at neutral scale, centered on the camera.
            UnregisterRegionIcons();
            worldMap.SetActive(false);
            worldMapScaleFactor = 1.0f;
            worldMapOffsetFactor = 0.0f;

            if (keepExternalState == false)
            {
                TownCanvasController.SetBlockStatus(false);
                new CharacterViewModule.SetCharactersStateCall { State = Character.State.Idle }.Dispatch();
                new TownMenu.SetVisibleCall { Tag = this.ToString(), VisibleStatus = MenuType.All, ChangeEnable = true }.Dispatch();
                new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Default }.Dispatch();
            }

            // Restores the audio snapshot that Show switched to the filtered one.
            SoundModule.SwitchAudioSnapshot("Snapshot");

            new WorldMapClosed().Dispatch();
        }

        /// <summary>
        /// Takes one of three paths. If the region and the resolved map are already current, it
        /// only hides the map if it is open. If the region is current but the map differs and the
        /// world map is closed, it portals without opening the map. Otherwise it opens the map with
        /// selection blocked, switches region and hides. Example: when the current region A is on
        /// map A2 and the world map is closed, ChangeTo("A") resolves to A's first map and portals
        /// there.
        /// </summary>
        public IEnumerator ChangeTo(string regionId, string map = null, bool silentUpdate = false, bool exceptCharacter = false, bool focusDefaultCharacter = false, float cameraSize = 0.0f, Vector3 cameraPosition = new Vector3())
        {
            if(townModule.GetCurrentRegionId() == regionId)
            {
                // A null or empty map means the region's first map.
                map = map.IsNullOrEmpty() ? GameDB.RegionTable[regionId].Maps[0] : map;
                if (townModule.GetCurrentMap() == map)
                {
                    if(IsWorldMapOpened())
                        yield return Hide(silentUpdate);
                    yield break;
                }
                else if(IsWorldMapOpened() == false)
                {
                    yield return townPortalModule.PortalTo(map, silentUpdate, exceptCharacter);
                    yield break;
                }
            }

            // 월드맵 on. 단순 포탈이 아니므로 강제로 오픈해서 RegionIcon 터치 X
            if(IsWorldMapOpened() == false)
            {
                // silentUpdate is passed as keepExternalState, so a silent change leaves the
                // status bar and the menu alone.
                yield return Show(silentUpdate, true);
            }

            // region icon 터치 전환 혹은 특정 맵으로 강제 전환
            yield return SwitchRegion(regionId, map, silentUpdate, exceptCharacter, focusDefaultCharacter, cameraSize, cameraPosition);

            // 월드맵 off
            yield return Hide(silentUpdate);
        }

        /// <summary>
        /// The active flag of the map object is set in Show and cleared at the end of Hide and in
        /// OnRegistered.
        /// </summary>
        public bool IsWorldMapOpened()
        {
            return worldMap.activeSelf;
        }
        #endregion

        #region Private Method
        private void Initialize()
        {
            // Loads the world map sprite once, at registration.
            worldMapRenderer.sprite = Resources.Load<Sprite>("UI/World/world_map_bg");
        }
        /// <summary>
        /// Sizes the map so it covers the whole view. When the sprite is relatively narrower than
        /// the screen, its width matches the view width and its height overflows; otherwise its
        /// height matches. Example: a 1920x1080 screen at size 80 gives a view of 160 high and
        /// about 284.4 wide. A 2:1 sprite exceeds the 1.78 screen ratio, so its height is scaled to
        /// 160 times the scale factor.
        /// </summary>
        private void FitToScreen( bool ignoreScaleFactor = false )
        {
            float spriteRatio = worldMapRenderer.sprite.rect.width / worldMapRenderer.sprite.rect.height;
            float screenRatio = (float)Screen.width / (float)Screen.height;

            float worldMapSizeVertical = camera.orthographicSize * 2;
            float worldMapSizeHorizontal = (worldMapSizeVertical / Screen.height) * Screen.width;

            float scaleFactor = ignoreScaleFactor ? 1.0f : worldMapScaleFactor;

            // Scale is reset before multiplying so repeated calls do not compound.
            worldMap.transform.localScale = Vector3.one;

            if (spriteRatio <= screenRatio)
            {
                worldMap.transform.localScale *= (worldMapSizeHorizontal * scaleFactor) / worldMapRenderer.sprite.bounds.size.x;
            }
            else
            {
                worldMap.transform.localScale *= (worldMapSizeVertical * scaleFactor) / worldMapRenderer.sprite.bounds.size.y; ;
            }

            worldMap.transform.localPosition = camera.transform.localPosition;

            // The sprite's size, not its position, drives the offset. Example: with icon offset
            // (0.75, 0.5) on a map 200 units wide and an offset factor of 1, the map moves 50
            // units left, so the icon lands on the camera.
            worldMap.transform.localPosition += CalcIconWorldOffset(currentRegionIconOffset.x, currentRegionIconOffset.y) * worldMapOffsetFactor * -1.0f;
        }

        #region RegionIcon
        private void RegisterRegionIcons()
        {
            UnregisterRegionIcons();

            // The current region is read from the town module each time icons are registered.
            currentRegionId = townModule.GetCurrentRegionId();
            
            foreach(RegionRow row in GameDB.RegionTable.Rows)
            {
                if (IsRegistrableRegion(row.Id) == false)
                {
                    continue;
                }

                GameObject iconObj = PrefabPool.Spawn(REGION_ICON_PREFAB_PATH, REGION_ICON_PARENT_PATH, instanceName: row.Id);
                var iconTr = iconObj.GetComponent<RectTransform>();
                // Positions use the camera as it is at registration time. ChangeCameraSetting
                // recomputes them on every zoom frame.
                iconTr.anchoredPosition = CalcIconScreenPosition(row.IconOffsetX, row.IconOffsetY);

                var nameText = iconObj.GetComponentInChildren<Text>();
                nameText.SetLocalizedText(row.IconName);

                var lockIconObj = iconObj.FindChild("lockIcon");
                lockIconObj.SetActive(StoryStorage.CheckRegionUnlocked(row.Id) == false);

                var iconBgImage = iconObj.FindChild<Image>("Image");
                // Only the current region's icon gets the highlight background and sets
                // currentRegionIconOffset. If the current region is not registered, the offset
                // keeps its previous value.
                if( currentRegionId == row.Id)
                {
                    currentRegionIconOffset = new Vector2(row.IconOffsetX, row.IconOffsetY);
                    iconBgImage.sprite = Resources.Load<Sprite>(REGION_ICON_HIGHLIGHT_BG_PATH);
                }
                else
                {
                    iconBgImage.sprite = Resources.Load<Sprite>(REGION_ICON_DEFAULT_BG_PATH);
                }
                
                RectTransform touchArea = iconTr.FindChildByName<RectTransform>("TouchArea");

                var minPos = CalcIconScreenPosition(row.TouchMinX, row.TouchMinY);
                var maxPos = CalcIconScreenPosition(row.TouchMaxX, row.TouchMaxY);

                touchArea.sizeDelta = new Vector2(maxPos.x - minPos.x, maxPos.y - minPos.y);
                // The touch rectangle runs from the row's min corner to its max corner and is
                // placed relative to the icon. Example: with the icon at (100,50), min (60,20) and
                // max (160,100), the size is (100,80), the center is (110,60), and the anchored
                // position is (10,10).
                touchArea.anchoredPosition = new Vector2(-iconTr.anchoredPosition.x + minPos.x + touchArea.sizeDelta.x / 2, -iconTr.anchoredPosition.y + minPos.y + touchArea.sizeDelta.y / 2);

                iconObj.SetActive(true);
                regionIcons.Add(iconObj.transform);
            }

            // The indicator is spawned after the loop, so it uses the offset the loop just set.
            RegisterRegionIndicator();
        }

        /// <summary>
        /// A region needs a table row and must be visible on the world map. The current region is
        /// then always shown, even if it fails IsSelectableRegion.
        /// </summary>
        private bool IsRegistrableRegion(string regionId)
        {
            if (GameDB.RegionTable.Contains(regionId) == false)
            {
                return false;
            }

            if (GameDB.RegionTable[regionId].WorldMapVisible == false)
            {
                return false;
            }
            
            if(regionId == townModule.GetCurrentRegionId())
            {
                return true;
            }

            return IsSelectableRegion(regionId);
        }

        private bool IsSelectableRegion(string regionId)
        {
            // Every other region is selectable. For this id, availability comes from
            // NonstopEventModule, and when it is available the event region unlock is also
            // attempted. This happens both at registration and on every click.
            if(regionId == "JustinStudio")
            {
                var nonstopEventModule = GameSystem.FindModule<NonstopEventModule>();
                bool result = nonstopEventModule.IsEventAvailable();
                if( result )
                {
                    nonstopEventModule.TryUnlockEventRegion();
                }
                return result;
            }
            return true;
        }

        private void RegisterRegionIndicator()
        {
            // The Animator is re-enabled on each spawn; TransferHereMarkAnimation disables it
            // before moving the marker.
            regionIndicator = PrefabPool.Spawn(REGION_INDICATOR_PREFAB_PATH, REGION_ICON_PARENT_PATH).GetComponent<RectTransform>();
            regionIndicator.GetComponent<Animator>().enabled = true;
            regionIndicator.SetActive(true);
            UpdateRegionIndicator();
        }

        /// <summary>
        /// Called after a scene load. It refreshes the lock icons and moves the indicator to the
        /// new current region. Icons are not respawned, so newly registrable regions appear only at
        /// the next Show.
        /// </summary>
        private void UpdateRegionIcons()
        {
            foreach(Transform iconTr in regionIcons)
            {
                if(GameDB.RegionTable.IdMap.ContainsKey(iconTr.name) == false)
                {
                    Debug.LogError($"GameDB에 RegionTable에 존재하지 않는 지역을 업데이트하려 했습니다. id={iconTr.name}");
                    continue;
                }

                var data = GameDB.RegionTable.IdMap[iconTr.name];
                var lockIconObj = iconTr.gameObject.FindChild("lockIcon");

                lockIconObj.SetActive(StoryStorage.CheckRegionUnlocked(data.Id) == false);

                if (currentRegionId == data.Id)
                {
                    currentRegionIconOffset = new Vector2(data.IconOffsetX, data.IconOffsetY);
                    UpdateRegionIndicator();
                }
            }
        }

        private void UpdateRegionIndicator()
        {
            // The indicator is placed at the current icon's canvas position, raised by
            // REGION_INDICATOR_OFFSET_Y.
            regionIndicator.anchoredPosition = CalcIconScreenPosition(currentRegionIconOffset.x, currentRegionIconOffset.y) + new Vector2(0.0f, REGION_INDICATOR_OFFSET_Y);
        }

        private void UnregisterRegionIcons()
        {
            // Called before each registration and after Hide's fade, so no icons from a previous
            // Show remain.
            Smart.Cleanup(ref regionIcons);
            Smart.Cleanup<RectTransform>(ref regionIndicator);
        }
        #endregion

        // 지역 선택 처리
        private IEnumerator ProcessUnlockedRegionClicked(string regionId)
        {
            // The region is switched only when it differs from the current one or the current map
            // is not its first map. Clicking the current region while on a secondary map therefore
            // returns to the main map. Afterwards the map hides and the attendance check's reply
            // is awaited.
            var currentMap = townModule.GetCurrentMap();
            var mainMap = GameDB.RegionTable[regionId].Maps[0];

            // 해금된 지역일 경우 해당 지역으로 이동 (지역 전환 연출)
            if (regionId != currentRegionId || currentMap != mainMap)
            {
                yield return SwitchRegion(regionId, null, true, false, true, 0.0f, new Vector3());
            }

            yield return Hide();

            var req = new AttendanceModule.CheckAttendanceRequest();
            yield return WaitFor.Reply(req);
        }

        private IEnumerator ProcessLockedRegionClicked()
        {
            // 미해금 지역일 경우 메시지 처리
            ClosableDialog dialog = ClosableDialog.Show(null, I18N.GetText("dialog_regionLocked"), I18N.GetText("btn_ok"), DialogOptions.AutoClose);

            yield return dialog.WaitForClose();
            
            regionSelectable = true;
        }

        // Map까지 고려한 지역 변경
        private IEnumerator SwitchRegion(string regionId, string map, bool silentUpdate, bool exceptCharacter, bool focusDefaultCharacter, float cameraSize = 0.0f, Vector3 cameraPosition = new Vector3())
        {
            // The indicator position is kept so that a failed load can move the marker back to it.
            var oldHereMarkPos = regionIndicator.anchoredPosition;

            yield return TransferHereMarkAnimation(regionId);
            
            // Loading happens only after the marker has reached the target icon.
            var result = townModule.LoadScene(regionId, map, false, silentUpdate == false, exceptCharacter);

            if (result)
            {
                // Camera choice: near the named character when focusing is requested, the region's
                // camera is not fixed and the character exists. Otherwise a near-zero cameraSize
                // means the initial settings, and any other size means the caller's size and
                // position. With focusing requested in a fixed-camera region, the cameraSize check
                // decides.
                if (focusDefaultCharacter && townModule.IsFixedCameraRegion() == false)
                {
                    var viewModule = GameSystem.FindModule<CharacterViewModule>();
                    var jamie = viewModule.FindCharacter("jamie");
                    if(jamie != null)
                    {
                        cameraSize = TownCameraController.GetInitialCameraSize();
                        // 캐릭터 근처로 카메라 포커싱
                        cameraPosition = TownCameraController.CalcRandomCameraPosBasedOnCharacter(jamie, cameraSize);

                        UpdateRegion(regionId, cameraSize, cameraPosition);
                    }
                    else
                    {
                        UpdateRegion(regionId);
                    }
                }
                else if(Math.Abs(cameraSize) < FLOAT_TOLELANCE)
                {
                    UpdateRegion(regionId);
                }
                else
                {
                    UpdateRegion(regionId, cameraSize, cameraPosition);
                }

                // Waits one update after a successful load before the caller continues, usually
                // into Hide.
                yield return WaitFor.Update();
            }
            else
            {
                Debug.LogWarning($"지역 이동에 실패하여 원래 지역으로 돌아갑니다. regionId={regionId}");
                //실패시의 here 이동.
                yield return TransferHereMarkAnimation(oldHereMarkPos);
            }
        }

        private void UpdateRegion(string regionId)
        {
            // Uses the town camera controller's initial size and position as the settings Hide
            // will restore.
            UpdateRegion(regionId, TownCameraController.GetInitialCameraSize(), TownCameraController.GetInitialCameraPosition());
        }

        private void UpdateRegion(string regionId, float cameraSize, Vector3 cameraPosition)
        {
            // Dispatched before currentRegionId is replaced, so Before still holds the old id.
            regionUpdatingMsg.Before = currentRegionId;
            regionUpdatingMsg.After = regionId;
            regionUpdatingMsg.Dispatch();
            
            currentRegionId = regionId;
            // Must run before the camera line below, because it updates currentRegionIconOffset
            // for the new region, and CalcTargetCameraPosition reads that offset.
            UpdateRegionIcons();
            camera.transform.localPosition = CalcTargetCameraPosition(ZOOM_OUT_CAMERA_SIZE);
            originalCameraSize = cameraSize;
            // Hide zooms back into these values instead of the ones saved by Show.
            originalCameraPosition = cameraPosition;

            FitToScreen();
        }

        /// <summary>
        /// Converts the sprite's local bounds by the map's local scale and position only. Example:
        /// sprite bounds centered at (0,0) with size (20,10), scale 8 and position (3,0) give
        /// center (3,0) and size (160,80).
        /// </summary>
        private Bounds GetWorldMapBounds()
        {
            Bounds bounds = worldMapRenderer.sprite.bounds;
            bounds.center = new Vector2(bounds.center.x * worldMap.transform.localScale.x + worldMap.transform.localPosition.x, bounds.center.y * worldMap.transform.localScale.y + worldMap.transform.localPosition.y);
            bounds.size = new Vector2(bounds.size.x * worldMap.transform.localScale.x, bounds.size.y * worldMap.transform.localScale.y);

            return bounds;
        }

        private Vector3 CalcIconWorldOffset(float offsetX, float offsetY)
        {
            var bounds = GetWorldMapBounds();

            // Offsets are measured from the map center: 0.5 is the center, 0 is the left or bottom
            // edge and 1 is the right or top edge. Example: (0.75, 0.25) on a 160x80 map gives
            // (40, -20).
            Vector3 offset = new Vector3(bounds.size.x * (offsetX - 0.5f), bounds.size.y * (offsetY - 0.5f), 0.0f);

            return offset;
        }

        private Vector3 CalcIconWorldPosition(float offsetX, float offsetY)
        {
            Bounds bounds = GetWorldMapBounds();

            Vector3 offset = CalcIconWorldOffset(offsetX, offsetY);
            // The z value is forced to 0 regardless of the map's depth.
            Vector3 position = new Vector3(bounds.center.x + offset.x, bounds.center.y + offset.y, 0.0f);
            
            return position;
        }

        private Vector2 CalcIconScreenPosition(float offsetX, float offsetY)
        {
            Vector3 worldPosition = CalcIconWorldPosition(offsetX, offsetY);
            Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition);

            // Screen pixels are divided by the canvas scale factor to give canvas units for
            // anchoredPosition. Example: pixel (960,540) at scale factor 2 becomes (480,270).
            screenPosition /= townCanvas.scaleFactor;

            return screenPosition;
        }

        private Vector3 CalcTargetCameraPosition(float cameraSize)
        {
            // This local copy shadows the field, so the saved town size is not touched.
            float originalCameraSize = camera.orthographicSize;
            // Temporarily applies the target size at scale factor 1, so the map is laid out as it
            // will be when fully open. The icon position is read there, and then the old size is
            // restored at the current scale factor.
            ChangeCameraSetting(cameraSize, camera.transform.localPosition, true);

            Vector3 cameraPosition = CalcIconWorldPosition(currentRegionIconOffset.x, currentRegionIconOffset.y) * -1.0f;

            ChangeCameraSetting(originalCameraSize, camera.transform.localPosition, false);

            return cameraPosition;
        }
        #endregion

        #region Coroutine
        private IEnumerator ZoomCamera(float sizeFrom, float sizeTo, Vector3 positionFrom, Vector3 positionTo)
        {
            var tracker = TimeTracker.Create(SHOW_AND_HIDE_DURATION, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                // Eases in when the size grows (zooming out) and eases out when it shrinks, over
                // SHOW_AND_HIDE_DURATION.
                float t = sizeFrom < sizeTo ? Easing.QuadIn(tracker.IntervalRate01) : Easing.QuadOut(tracker.IntervalRate01);

                ChangeCameraSetting(Mathf.LerpUnclamped(sizeFrom, sizeTo, t), Vector3.LerpUnclamped(positionFrom, positionTo, t));
                yield return WaitFor.Update();
            }

            // Sets the exact end values, since the last loop frame may stop short of them.
            ChangeCameraSetting(sizeTo, positionTo);
        }

        /// <summary>
        /// Fades the map's alpha through its own chore while tweening the scale factor and offset
        /// factor. On show, scale goes from 2.5 to 1 and offset from 1 to 0, so the map shrinks
        /// from a close-up on the current region into full view. Hide runs the reverse. These
        /// factors only take effect when FitToScreen runs, which ZoomCamera triggers each frame.
        /// Example: at eased t = 0.75 on show, scale is 1.375 and offset is 0.25.
        /// </summary>
        private IEnumerator SetWorldMapVisible(bool visible)
        {
            Func<float, float> easingFunc;
            float alphaFrom;
            float alphaTo;

            if (visible)
            {
                easingFunc = Easing.QuadOut;
                alphaFrom = 0.0f;
                alphaTo = 1.0f;
            }
            else
            {
                easingFunc = Easing.ExpoIn;
                alphaFrom = 1.0f;
                alphaTo = 0.0f;
            }

            worldMapAlphaChore = TweenAnimation.CreateChore(new TweenAnimation.Data()
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = easingFunc,
                GameObject = worldMap,
                AlphaFrom = alphaFrom,
                AlphaTo = alphaTo,
                Duration = SHOW_AND_HIDE_DURATION,
            });
            worldMapAlphaChore.Execute();

            float scaleFrom = visible ? MAX_WORLD_MAP_SCALE_FACTOR : 1.0f;
            float scaleTo = visible ? 1.0f : MAX_WORLD_MAP_SCALE_FACTOR;
            float offsetFrom = visible ? 1.0f : 0.0f;
            float offsetTo = visible ? 0.0f : 1.0f;

            var tracker = TimeTracker.Create(SHOW_AND_HIDE_DURATION, ClockType.UnityFrameTime);
            while( tracker.IsIntervalOver == false )
            {
                float t = visible ? Easing.QuadOut(tracker.IntervalRate01) : Easing.QuadIn(tracker.IntervalRate01);
                worldMapScaleFactor = Mathf.LerpUnclamped(scaleFrom, scaleTo, t);
                worldMapOffsetFactor = Mathf.LerpUnclamped(offsetFrom, offsetTo, t);

                yield return WaitFor.Update();
            }

            // Set exactly at the end so that later FitToScreen calls see the final values.
            worldMapScaleFactor = scaleTo;
            worldMapOffsetFactor = offsetTo;
        }

        /// <summary>
        /// Every camera change passes through here. It sets the camera, refits the map, recomputes
        /// each icon's position and touch rectangle, and moves the indicator.
        /// </summary>
        private void ChangeCameraSetting(float size, Vector3 position, bool ignoreScaleFactor = false)
        {
            this.camera.orthographicSize = size;
            this.camera.transform.localPosition = position;

            FitToScreen(ignoreScaleFactor);
            foreach (var iconTr in regionIcons)
            {
                RectTransform iconRect = iconTr.GetComponent<RectTransform>();
                var text = iconTr.GetComponentInChildren<Text>();

                // Each icon's row is found by comparing the localized icon name with the icon's
                // displayed text, not by the icon's object name.
                var row = GameDB.RegionTable.Rows.Find(x => I18N.GetText(x.IconName) == text.text);

                iconRect.anchoredPosition = CalcIconScreenPosition(row.IconOffsetX, row.IconOffsetY);

                RectTransform touchArea = iconRect.FindChildByName<RectTransform>("TouchArea");

                var minPos = CalcIconScreenPosition(row.TouchMinX, row.TouchMinY);
                var maxPos = CalcIconScreenPosition(row.TouchMaxX, row.TouchMaxY);

                touchArea.sizeDelta = new Vector2(maxPos.x - minPos.x, maxPos.y - minPos.y);
                touchArea.anchoredPosition = new Vector2(-iconRect.anchoredPosition.x + minPos.x + touchArea.sizeDelta.x / 2, -iconRect.anchoredPosition.y + minPos.y + touchArea.sizeDelta.y / 2);
            }

            UpdateRegionIndicator();
        }

        private IEnumerator TransferHereMarkAnimation(string regionId)
        {
            // Ends at once when no icon exists for the region, so the marker does not move.
            var targetIcon = regionIcons.Find(x => x.name == regionId);
            if (targetIcon == null)
            {
                yield break;
            }

            var regionData = GameDB.RegionTable.IdMap[regionId];

            var positionFrom = regionIndicator.anchoredPosition;

            var positionTo = CalcIconScreenPosition(regionData.IconOffsetX, regionData.IconOffsetY);
            // The target is the icon's current canvas position, raised by the indicator offset.
            positionTo.y += REGION_INDICATOR_OFFSET_Y;

            yield return TransferHereMarkAnimation(positionFrom, positionTo);
        }

        private IEnumerator TransferHereMarkAnimation(Vector2 positionTo)
        {
            // Ends at once when the marker is already at the target.
            if (positionTo == regionIndicator.anchoredPosition)
            {
                yield break;
            }

            Vector2 positionFrom = regionIndicator.anchoredPosition;

            yield return TransferHereMarkAnimation(positionFrom, positionTo);
        }

        private IEnumerator TransferHereMarkAnimation(Vector2 positionFrom, Vector2 positionTo)
        {
            // The Animator is disabled even when no move follows, and stays disabled until the
            // next RegisterRegionIndicator.
            regionIndicator.GetComponent<Animator>().enabled = false;

            if (positionFrom.Approximately(positionTo))
            {
                yield break;
            }

            var tracker = TimeTracker.Create(REGION_INDICATOR_TRNASFER_DURATION, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                // BackOut easing over 1.4 seconds. The marker moves with this eased value on each
                // frame until the interval ends.
                float t = Easing.BackOut(tracker.IntervalRate01);

                regionIndicator.anchoredPosition = Vector2.LerpUnclamped(positionFrom, positionTo, t);
                yield return WaitFor.Update();
            }
        }

        #endregion
    }
}
