/*
 * Loads a town region map from a JSON file into a TownWorld and builds the 2D scene from it:
 * camera, screen border, grid map, the floor, under-prop and prop sprite layers, and optionally
 * the characters. LoadScene is the entry point. It skips a reload of the same region and map
 * unless forced, then applies the world through ApplyTownWorldForGame and stores the visited
 * region. After that it dispatches camera reinitialisation, a delayed quest update, the BGM and a
 * delayed LoadCompleted message. The current region, map and world live in fields that the
 * getters, ReapplyCurrentTownCharacter and AddOrUpdatePropChangeHistory read, so those need a
 * completed load first. Saved prop activation changes are replayed on each applied load, and
 * cached sprite atlases carry over between loads until they are cleared.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;

namespace MT
{
    public class TownModule : Module
    {
        #region 씬 오브젝트

        [SceneObject("2DRoot")]
        private GameObject root;

        [SceneObject("2DRoot/Camera")]
        private Camera camera;

        [GameObject("2DRoot", "ScreenBorder")]
        private RectTransform screenBorderRectTr;

        [GameObject("2DRoot", "GridMap")]
        private GridMap gridMap;

        /// <summary>
        /// The three sprite layer objects are parents whose children InitializeTown destroys and
        /// ApplyTownWorldForGame recreates.
        /// </summary>
        [GameObject("2DRoot", "FloorView")]
        private GameObject floorView;

        [GameObject("2DRoot", "UnderPropView")]
        private GameObject underPropView;

        [GameObject("2DRoot", "PropView")]
        private GameObject propView;

        [GameObject("2DRoot", "CharacterView")]
        private GameObject characterView;

        [SceneObject("UIRoot/CustomDialogCanvas")]
        private Canvas customDialogCanvas;

        #endregion

        /// <summary>
        /// Used as the region on registration when no last visited region is stored, and written
        /// back by CorrectLastVisitRegionId over an event region.
        /// </summary>
        public const string DEFAULT_REGION_ID = "JamieHouse";

        /// <summary>
        /// Map files are read as {LOAD_FOLDER_PATH}/{map}.json, e.g. map "A" gives
        /// Assets/MT/Resources/Town/Data/A.json.
        /// </summary>
        private const string LOAD_FOLDER_PATH = "Assets/MT/Resources/Town/Data";
        private const string TOWN_BGM_PREFIX = "TownBgm_";

        /// <summary>
        /// Objects created for each sprite layer, searched by name in FindObjectFromScene; they are
        /// null until the first load and again after InitializeTown.
        /// </summary>
        private List<Transform> floorObjects = null;
        private List<Transform> underPropObjects = null;
        private List<Transform> propObjects = null;

        /// <summary>
        /// lastRegionId holds the region that was current before the latest applied load, so it is
        /// still null after the first load.
        /// </summary>
        private string lastRegionId;
        private string currentRegionId;
        private string currentMap;
        private string currentBGM;
        private TownWorld currentTownWorld;

        /// <summary>
        /// Child modules are created once, registered with GameSystem in OnRegistered and
        /// unregistered by type in OnUnregistering.
        /// </summary>
        private WardrobeModule wardrobeModule = new WardrobeModule();
        private CharacterViewModule characterViewModule = new CharacterViewModule();
        private TownPortalModule townPortalModule = new TownPortalModule();

        /// <summary>
        /// Passed to every TownWorld built by LoadScene, so whatever it holds carries over between
        /// maps until ClearAtalses runs.
        /// </summary>
        private Dictionary<string, SpriteAtlas> atlases = new Dictionary<string, SpriteAtlas>();

        /// <summary>
        /// Child modules are registered before the load because the load calls into
        /// characterViewModule. The load uses the stored region, or the default one, with that
        /// region's first map.
        /// </summary>
        public override void OnRegistered()
        {
            RegisterViewModule();

            var lastRegionId = BasicStorage.GetLastVisitRegionId();
            var regionId = !lastRegionId.IsNullOrEmpty() ? lastRegionId : DEFAULT_REGION_ID;
            LoadScene(regionId);
        }

        /// <summary>
        /// Stops the BGM, destroys the scene objects and clears the characters before unregistering
        /// the child modules, then unloads the cached atlases and hides the dialog canvas.
        /// </summary>
        public override void OnUnregistering()
        {
            SoundModule.StopBGM(0f);
            InitializeTown();
            UnregisterViewModule();
            ClearAtalses();
            customDialogCanvas.SetActive(false);
        }

        /// <summary>
        /// Ignores unknown region ids and force-loads the region's first map even when it is
        /// already shown.
        /// </summary>
        [DevCommand("MT", "지역맵 로드")]
        void LoadScene_Dev(string regionId)
        {
            if (!GameDB.RegionTable.IdMap.ContainsKey(regionId))
                return;

            LoadScene(regionId, null, true);
        }

        /// <summary>
        /// Returns false when the same region and map are already loaded and forcedLoad is false,
        /// or when the map file fails to load, and true otherwise. regionId must exist in
        /// RegionTable, since it is indexed before any check.
        /// </summary>
        public bool LoadScene(string regionId, string map = null, bool forcedLoad = false, bool doQuestUpdate = true, bool exceptCharacter = false, bool doResourceUnload = false)
        {
            // An empty map falls back to the region's first map, so LoadScene(r) and LoadScene(r,
            // firstMap) count as the same load for the skip check below.
            map = !map.IsNullOrEmpty() ? map : GameDB.RegionTable[regionId].Maps[0];
            if (!forcedLoad && regionId == currentRegionId && map == currentMap)
            {
                return false;
            }

            // 현재 해상도에 상대적인 threshold 계산
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = Mathf.RoundToInt(Screen.dpi / 10f);

            if (doResourceUnload)
            {
                // Done before the new TownWorld is created, so that world starts with an empty
                // atlas cache.
                ClearAtalses();
            }

            var townWorld = new TownWorld(atlases);
            var filePath = $"{LOAD_FOLDER_PATH}/{map}.json";
            // Loading goes into a fresh TownWorld before the scene is touched, so a failed load
            // returns with the current scene and its state fields unchanged.
            if (!TownStorage.Load(filePath, townWorld))
                return false;

            ApplyTownWorldForGame(townWorld, regionId, map, exceptCharacter);

            // Saved on every successful load, including forced reloads of the same map.
            BasicStorage.LastVisitStoryId = regionId;
            StorageModule.Save<BasicStorage>();

            new TownCameraController.ReinitializeCall().Dispatch(null);    // 카메라 영역 재설정

            // Event regions, as judged by IsEventRegion, skip the quest refresh.
            if (doQuestUpdate && !IsEventRegion(regionId))              // 지역이 변한 후 퀘스트 갱신
            {
                new StoryQuest.UpdateUnlockableQuestCall().DelayedDispatch(0.5f, null);
            }

            if (doResourceUnload)
            {
                // Runs after the old scene was cleared and the new one built, so the unload sees
                // only the new scene's references; GC.Collect then reclaims managed memory.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }

            // When a region has no BGM name, PlayBGM is not called and currentBGM keeps its
            // earlier value; BgmName "Rain" would play "TownBgm_Rain".
            if (!GameDB.RegionTable[regionId].BgmName.IsNullOrEmpty())
            {
                currentBGM = TOWN_BGM_PREFIX + GameDB.RegionTable[regionId].BgmName;
                SoundModule.PlayBGM(currentBGM);
            }

            // Sent 0.1 later, after the synchronous apply above, carrying the loaded region id.
            new LoadCompleted() { RegionId = regionId }.DelayedDispatch(0.1f, null);

            return true;
        }

        /// <summary>
        /// These getters return state set by the last ApplyTownWorldForGame, and each is null
        /// before the first load.
        /// </summary>
        public string GetLastRegionId()
        {
            return lastRegionId;
        }

        public string GetCurrentRegionId()
        {
            return currentRegionId;
        }

        public string GetCurrentMap()
        {
            return currentMap;
        }

        public string GetCurrentBGM()
        {
            return currentBGM;
        }

        public TownWorld GetCurrentTownWorld()
        {
            return currentTownWorld;
        }

        /// <summary>
        /// Searches only the lists built for the current map, matching the GameObject name exactly
        /// and returning the first match or null. Other view types log an error and return null.
        /// </summary>
        public Transform FindObjectFromScene(TownViewType viewType, string name)
        {
            if (name.IsNullOrEmpty())
                return null;

            List<Transform> objectList;
            switch (viewType)
            {
                case TownViewType.Prop:
                    objectList = propObjects;
                    break;
                case TownViewType.UnderProp:
                    objectList = underPropObjects;
                    break;
                case TownViewType.Floor:
                    objectList = floorObjects;
                    break;
                default:
                    Debug.LogError($"유효하지 않은 ViewType으로부터 GameObject를 찾으려 했습니다. VeiwType: {viewType}");
                    return null;
            }

            return objectList.Find(x => x.name == name);
        }

        /// <summary>
        /// History is kept per region-map key in StoryStorage. An entry with the same PropName is
        /// overwritten field by field, otherwise data.Clone() is appended, and StoryStorage is
        /// saved on every call.
        /// </summary>
        public void AddOrUpdatePropChangeHistory(PropChangeData data)
        {
            if (currentRegionId.IsNullOrEmpty())
            {
                Debug.LogError("프랍 변경 히스토리를 저장하기 위해선 지역맵이 로드되어야 합니다.");
                return;
            }

            // Built with GetRegionMapKey, so changes on a region's first map share the bare region
            // id key with a null map.
            var key = GetRegionMapKey(currentRegionId, currentMap);
            if (!StoryStorage.PropChangeHistory.ContainsKey(key))
            {
                StoryStorage.PropChangeHistory.Add(key, new List<PropChangeData>());
            }

            var prop = StoryStorage.PropChangeHistory[key].Find(x => x.PropName == data.PropName);
            if (prop != null)
            {
                prop.ViewType = data.ViewType;
                prop.PropName = data.PropName;
                prop.IsActive = data.IsActive;
                prop.Delay = data.Delay;
            }
            else
            {
                StoryStorage.PropChangeHistory[key].Add(data.Clone());
            }

            StorageModule.Save<StoryStorage>();
        }

        /// <summary>
        /// Rebuilds only the characters for the current region and map, leaving sprites and grid
        /// untouched, and does nothing before a load. ClearViewModule gets false here, unlike the
        /// true passed in InitializeTown.
        /// </summary>
        public void ReapplyCurrentTownCharacter()
        {
            if (currentRegionId.IsNullOrEmpty() || currentMap.IsNullOrEmpty() || currentTownWorld == null)
                return;

            characterViewModule.ClearViewModule(false);

            currentTownWorld.ApplyTownCharacter(characterView, currentRegionId);
            characterViewModule.ApplyCharacterArrangement(currentRegionId, currentMap);
        }

        /// <summary>
        /// Compares the current region with the same literal that IsEventRegion uses, but without
        /// passing it through GetCorrectedRegionId.
        /// </summary>
        public bool IsFixedCameraRegion()
        {
            return currentRegionId == "JustinStudio";
        }


        public static bool IsEventRegion(string regionId)
        {
            return StoryStorage.GetCorrectedRegionId(regionId) == "JustinStudio";
        }

        /// <summary>
        /// When the stored last visit region is an event region, it is replaced with
        /// DEFAULT_REGION_ID and BasicStorage is saved; otherwise nothing is written.
        /// </summary>
        public static void CorrectLastVisitRegionId()
        {
            if (IsEventRegion(BasicStorage.LastVisitStoryId))
            {
                BasicStorage.LastVisitStoryId = DEFAULT_REGION_ID;
                StorageModule.Save<BasicStorage>();
            }
        }

        /// <summary>
        /// Returns null for empty or unknown regions. The first map or an empty map gives the bare
        /// region id, and other maps give region_map: for region R with maps [M0, M1], (R, M1)
        /// gives "R_M1", while (R, M0) and (R, null) give "R".
        /// </summary>
        public static string GetRegionMapKey(string regionId, string map)
        {
            if (regionId.IsNullOrEmpty())
                return null;

            if (!GameDB.RegionTable.IdMap.ContainsKey(regionId))
                return null;

            return map.IsNullOrEmpty() || map == GameDB.RegionTable[regionId].Maps[0] ? regionId : $"{regionId}_{map}";
        }

        private void RegisterViewModule()
        {
            GameSystem.RegisterModule(wardrobeModule, ModulePriority.Default);
            GameSystem.RegisterModule(characterViewModule, ModulePriority.Default);
            GameSystem.RegisterModule(townPortalModule, ModulePriority.Default);
        }

        private void UnregisterViewModule()
        {
            GameSystem.UnregisterModule<CharacterViewModule>();
            GameSystem.UnregisterModule<WardrobeModule>();
            GameSystem.UnregisterModule<TownPortalModule>();
        }

        /// <summary>
        /// For each sprite layer it drops the object list and destroys every child, walking from
        /// the last child index down. It then clears the characters and resets the grid with
        /// PointI.Zero.
        /// </summary>
        private void InitializeTown()
        {
            if (floorObjects != null)
            {
                floorObjects.Clear();
                floorObjects = null;
            }

            for (int i = floorView.transform.childCount - 1; 0 <= i; i--)
            {
                GameObject.Destroy(floorView.transform.GetChild(i).gameObject);
            }

            if (underPropObjects != null)
            {
                underPropObjects.Clear();
                underPropObjects = null;
            }

            for (int i = underPropView.transform.childCount - 1; 0 <= i; i--)
            {
                GameObject.Destroy(underPropView.transform.GetChild(i).gameObject);
            }

            if (propObjects != null)
            {
                propObjects.Clear();
                propObjects = null;
            }

            for (int i = propView.transform.childCount - 1; 0 <= i; i--)
            {
                GameObject.Destroy(propView.transform.GetChild(i).gameObject);
            }

            characterViewModule.ClearViewModule(true);

            gridMap.Initialize(PointI.Zero);
        }

        /// <summary>
        /// Clears the old scene first, then sets the state fields so lastRegionId captures the
        /// previous region. Camera, border and grid info are applied before the sprite layers, and
        /// movability is recomputed once the layers exist. Sorting order over the whole root is
        /// updated last.
        /// </summary>
        private void ApplyTownWorldForGame(TownWorld townWorld, string regionId, string map, bool exceptCharacter = false)
        {
            InitializeTown();

            lastRegionId = currentRegionId;
            currentRegionId = regionId;
            currentMap = map;
            currentTownWorld = townWorld;

            townWorld.ApplyMainCameraInfo(camera.gameObject);
            townWorld.ApplyScreenBorderInfo(screenBorderRectTr.gameObject);
            townWorld.ApplyGridMapInfo(gridMap);
            floorObjects = townWorld.ApplyTownSprite(floorView, TownViewType.Floor, regionId, map);
            underPropObjects = townWorld.ApplyTownSprite(underPropView, TownViewType.UnderProp, regionId, map);
            propObjects = townWorld.ApplyTownSprite(propView, TownViewType.Prop, regionId, map);
            gridMap.UpdateMovableState();

            if (!exceptCharacter)
            {
                townWorld.ApplyTownCharacter(characterView, regionId);
                characterViewModule.ApplyCharacterArrangement(regionId, map);
            }

            // Runs after the sprite layers are built, because it looks props up in the lists just
            // filled.
            ApplyPropChangeHistory(regionId, map);

            GridMap.UpdateSortingOrder(root, false);
        }

        /// <summary>
        /// For each saved entry, finds the object in its layer, sets its active state, and adds or
        /// removes its grid info to match. Entries whose object isn't in the scene are logged and
        /// skipped, and grid movability is recomputed once at the end.
        /// </summary>
        private void ApplyPropChangeHistory(string regionId, string map)
        {
            var key = GetRegionMapKey(regionId, map);
            if (key.IsNullOrEmpty() || !StoryStorage.HasPropChangeHistory(key))
                return;

            foreach (var propData in StoryStorage.GetPropChangeHistory(key))
            {
                var obj = FindObjectFromScene(propData.ViewType, propData.PropName);
                if (obj == null)
                {
                    Debug.LogWarning($"씬에 로드되지 않은 프랍의 상태를 변경하려 했습니다. PropName: {propData.PropName}");
                    continue;
                }

                obj.SetActive(propData.IsActive);

                var prop = obj.GetComponent<Prop>();
                if (propData.IsActive)
                {
                    GridMap.AddSpriteGridInfo(propData.ViewType, prop);
                }
                else
                {
                    GridMap.RemoveSpriteGridInfo(propData.ViewType, prop);
                }
            }

            gridMap.UpdateMovableState();
        }

        /// <summary>
        /// Unloads every cached atlas, then empties the dictionary so no later TownWorld receives a
        /// released atlas.
        /// </summary>
        private void ClearAtalses()
        {
            foreach (var atlas in atlases)
            {
                Resources.UnloadAsset(atlas.Value);
            }

            atlases.Clear();
        }

        /// <summary>
        /// Dispatched by LoadScene after a successful load, carrying the loaded region id.
        /// </summary>
        public class LoadCompleted : MessageBase
        {
            public string RegionId;
        }
    }
}
