/*
 * Edit-mode controller for the town editor scene. Static fields hold Root and its fixed child
 * views, and on every editor tick Update snaps props to grid cells, binds spine characters to
 * CharacterView children and refreshes the grid's movable state. Saving and loading go through
 * TownStorage and a TownWorld built over the shared atlases map. While stopUpdate is set, Update
 * returns early. Until InitializeSceneObjects has found the views, the null checks in Update skip
 * all work.
 */
using System.Collections.Generic;
using MT.Model;
using UnityEngine;
using Melvezo;
using UnityEngine.U2D;
using System.Linq;
using MT.Common;

namespace MT
{
    // 타운 에디터를 리소스 관리 + 에디터의 기능을 조합하도록 했다
    // 원래 에디터에서 기능을 추가하려면 재빌드가 계속 필요하기 때문에 그런 요소를 최대한 배제할 목적이다
    // 에디터 빌드가 언제 일어나는지 예측할 수 없기 때문에 지속적으로 인스턴스화 하기 위해 아래 어트리뷰트를 부여합니다
    // 에디터인 TownToolWindow.cs에서 이 클래스를 호출하려면 기존에 제공하는 방법이 아닌 인스턴스화 하여 임의로 사용해야 합니다
    [ExecuteInEditMode]
    public class TownEditorManager : UnityComponent
    {
        public static TownStorage TownStorage = new TownStorage();
        /// <summary>
        /// Spine wrappers keyed by character Id, which is the child's name under CharacterView;
        /// they are matched to children by Transform instance Id, not by name.
        /// </summary>
        static Dictionary<string, CompositeSpineCharacter> spineCharacters = new Dictionary<string, CompositeSpineCharacter>();
        static Dictionary<string, SpriteAtlas> atlases = new Dictionary<string, SpriteAtlas>();

        public const string DEFAULT_SAVE_FOLDER_PATH = "Assets/MT/Resources/Town/Data";
        public const float INITIAL_CAMERA_SIZE = 3.0f;
        public const float INITIAL_SCREEN_BORDER_WIDTH = 20.0f;
        public const float INITIAL_SCREEN_BORDER_HEIGHT = 20.0f;

        static GameObject root;
        static GameObject mainCamera;
        static GameObject screenBorder;
        static GameObject gridMap;
        static GameObject floorView;
        static GameObject underPropView;
        static GameObject propView;
        static GameObject characterView;

        public static GameObject Root => root;
        public static GameObject MainCamera => mainCamera;
        public static GameObject ScreenBorder => screenBorder;
        public static GameObject GridMap => gridMap;
        public static GameObject FloorView => floorView;
        public static GameObject UnderPropView => underPropView;
        public static GameObject PropView => propView;
        public static GameObject CharacterView => characterView;

        /// <summary>
        /// While true, Update returns at once; each static operation that rebuilds or reads the
        /// scene sets it and clears it when done.
        /// </summary>
        static bool stopUpdate = false;

        /// <summary>
        /// Looks up fixed paths under Root, and the Initialize calls that follow use the results
        /// without null checks, so a missing object throws; it resets the camera to the origin with
        /// size 3 and the border to 20 by 20, and starts the grid from PointI.Zero.
        /// </summary>
        public static void InitializeSceneObjects()
        {
            stopUpdate = true;
            root = GameObject.Find("Root");
            mainCamera = GameObject.Find("Root/Camera");
            screenBorder = GameObject.Find("Root/ScreenBorder");
            gridMap = GameObject.Find("Root/GridMap");
            floorView = GameObject.Find("Root/FloorView");
            underPropView = GameObject.Find("Root/UnderPropView");
            propView = GameObject.Find("Root/PropView");
            characterView = GameObject.Find("Root/CharacterView");
            InitializeMainCamera();
            InitializeScreenBorder();
            InitializeGridMap();
            InitializeViewObject(FloorView);
            InitializeViewObject(UnderPropView);
            InitializeViewObject(PropView);
            InitializeViewObject(CharacterView);
            Debug.Log("Scene is Initialized successfully!");
            stopUpdate = false;
        }

        public static void SaveToJson(string path)
        {
            stopUpdate = true;
            var townWorld = ExtractTownWorld();
            TownStorage.Save(path, townWorld);
            stopUpdate = false;
        }

        /// <summary>
        /// Resets the scene first, so when TownStorage.Load returns false the scene stays reset
        /// with nothing applied.
        /// </summary>
        public static void LoadFromJson(string path)
        {
            stopUpdate = true;
            InitializeSceneObjects();
            var townWorld = new TownWorld(atlases);
            var result = TownStorage.Load(path, townWorld);
            if (result)
            {
                ApplyTownWorld(townWorld);
                UpdateSortingOrder();
            }
            stopUpdate = false;
        }

        /// <summary>
        /// Moves CharacterView children whose name is a key in positions, and the other children
        /// keep their place.
        /// </summary>
        public static void UpdateCharacterPositions(Dictionary<string, Vector3> positions)
        {
            if (CharacterView == null)
                return;

            foreach (Transform t in CharacterView.transform)
            {
                if (positions.ContainsKey(t.name))
                    t.localPosition = positions[t.name];
            }
        }

        public static void UpdateSortingOrder()
        {
            // QA: 여러 객체의 Sorting Order를 변경하는 과정에서 GridMap.cs가 값을 보고 자동으로 업데이트 하기 때문에
            // 아무 곳에서나 함수 한번 호출하면 잘 변경이 됩니다.
            MT.GridMap.ExtractGridInfoForEditor(TownEditorManager.Root);
            MT.GridMap.UpdateSortingOrder(TownEditorManager.Root, false);
        }

        /// <summary>
        /// Runs the same refresh steps as Update without the stopUpdate check, for callers outside
        /// the update loop.
        /// </summary>
        public static void UpdateTownView()
        {
            UpdateViewAndGirdMap(floorView);
            UpdateViewAndGirdMap(underPropView);
            UpdateViewAndGirdMap(propView);

            UpdateCharacterView();
            UpdateMovableState();
        }

        /// <summary>
        /// Dictionary.Add throws when characterId is already present, so character names under
        /// CharacterView must be unique.
        /// </summary>
        public static void AddNewTownCharacter(string characterId, CompositeSpineCharacter spineCharacter)
        {
            spineCharacters.Add(characterId, spineCharacter);
            UpdateSortingOrder();
        }

        public static CompositeSpineCharacter FindSpineCharacter(string name) => spineCharacters.GetOrDefault(name);

        /// <summary>
        /// Loads GameDB and SpineDB on each enable, and registers SpineModule only when none is
        /// registered yet.
        /// </summary>
        protected override void OnEnable()
        {
            // 스파인 캐릭터를 표시하는데 필요함
            GameDB.Initialize();
            SpineDB.Load();
            if (GameSystem.FindModule<SpineModule>() == null)
            {
                GameSystem.RegisterModule(new SpineModule(), ModulePriority.Default);
            }
            base.OnEnable();
        }

        /// <summary>
        /// Clears the four views, unregisters SpineModule and unloads each atlas held in the
        /// atlases map.
        /// </summary>
        protected override void OnDestroy()
        {
            if (FloorView != null)
            {
                InitializeViewObject(FloorView);
            }
            if (UnderPropView != null)
            {
                InitializeViewObject(UnderPropView);
            }
            if (PropView != null)
            {
                InitializeViewObject(PropView);
            }
            if (CharacterView != null)
            {
                InitializeViewObject(CharacterView);
            }
            if (GameSystem.FindModule<SpineModule>() != null)
            {
                GameSystem.UnregisterModule<SpineModule>();
            }

            //에셋 언로드
            foreach(var e in atlases)
            {
                Resources.UnloadAsset(e.Value);
            }
        }

        void Update()
        {
            if (stopUpdate)
                return;

            UpdateViewAndGirdMap(floorView);
            UpdateViewAndGirdMap(underPropView);
            UpdateViewAndGirdMap(propView);
            
            UpdateCharacterView();
            UpdateMovableState();
        }

        /// <summary>
        /// Places each Prop child that has no OffsetFromPosition and whose Bottom cell lies inside
        /// the grid at that cell's center, lowered 0.25, plus Offset; a center of (1, 2) with
        /// Offset (0.1, 0) gives (1.1, 1.75, 0), and z is always reset to 0.
        /// </summary>
        static void UpdateViewAndGirdMap(GameObject view)
        {
            if (view == null || GridMap == null)
                return;

            var gridMapComponent = GridMap.GetComponent<GridMap>();
            foreach (Transform t in view.transform)
            {
                var prop = t.GetComponent<Prop>();
                if (prop.OffsetFromPosition || prop.Bottom.x < 0 || prop.Bottom.y < 0 || gridMapComponent.Cells.Width <= prop.Bottom.x || gridMapComponent.Cells.Height <= prop.Bottom.y)
                    continue;

                var pos = gridMapComponent.TransCellCenterToWorldCoord(prop.Bottom);
                pos.y -= 0.25f;
                t.localPosition = new Vector3(pos.x + prop.Offset.x, pos.y + prop.Offset.y, 0);
            }
        }

        /// <summary>
        /// For each child named as a character that has a spine row, reuses or creates the wrapper
        /// and reapplies the row on every tick. It writes the child's cell coordinate into the
        /// matching CharacterInfo and forces the default scale. Children with other names are left
        /// untouched.
        /// </summary>
        static void UpdateCharacterView()
        {
            if (CharacterView == null || gridMap == null)
                return;

            var gridMapComponent = GridMap.GetComponent<GridMap>();
            foreach (Transform child in CharacterView.transform)
            {
                if (GameDB.CharacterTable.IdMap.ContainsKey(child.name) == false)
                    continue;

                var cid = GameDB.CharacterTable.IdMap[child.name].Spine;
                if (SpineDB.Exist(cid) == false)
                    continue;

                // The match is by instance Id, so a renamed child keeps its wrapper.
                var spineCharacter = spineCharacters.Values.FirstOrDefault(x => x.Tr.GetInstanceID() == child.GetInstanceID());
                if (spineCharacter == null)
                {
                    spineCharacter = new CompositeSpineCharacter();
                    spineCharacter.Setup(child, SpineSkeletonType.Animation);
                    SpineRowEx.ApplyRow(spineCharacter, SpineDB.GetRow(cid));
                    AddNewTownCharacter(child.name, spineCharacter);
                }
                else
                {
                    SpineRowEx.ApplyRow(spineCharacter, SpineDB.GetRow(cid));
                }

                var characterViewComponent = CharacterView.GetComponent<CharacterView>();
                var characterInfo = characterViewComponent.CharacterInfos.Find(x => x.Name == child.name);
                if (characterInfo != null)
                {
                    characterInfo.Position = gridMapComponent.TransWorldToCellCoord(child.localPosition);
                }
                child.localScale = TownCharacter.DEFAULT_LOCAL_SCALE;
            }

            // 캐릭터 뷰 자식이 빠지면 딕셔너리에서도 정리합니다
            var removeSet = new List<string>();
            foreach (var t in spineCharacters)
            {
                bool isFind = false;
                foreach (Transform name in CharacterView.transform)
                {
                    if (name.GetInstanceID() == t.Value.Tr.GetInstanceID())
                    {
                        isFind = true;
                        break;
                    }
                }
                if (isFind == false)
                {
                    removeSet.Add(t.Key);
                }
            }
            // Removal happens after the loop because removing from a Dictionary while enumerating
            // it throws InvalidOperationException.
            foreach (var key in removeSet)
            {
                spineCharacters[key].Cleanup();
                spineCharacters.Remove(key);
            }
        }

        static void UpdateMovableState()
        {
            if (GridMap == null)
                return;

            var gridMapComponent = GridMap.GetComponent<GridMap>();
            gridMapComponent.UpdateMovableState();
        }

        static void InitializeMainCamera()
        {
            MainCamera.transform.position = Vector3.zero;
            MainCamera.transform.rotation = Quaternion.identity;
            MainCamera.GetComponent<Camera>().orthographicSize = INITIAL_CAMERA_SIZE;
        }

        static void InitializeScreenBorder()
        {
            var rect = ScreenBorder.GetComponent<RectTransform>();
            rect.localPosition = Vector3.zero;
            rect.sizeDelta = new Vector2(INITIAL_SCREEN_BORDER_WIDTH, INITIAL_SCREEN_BORDER_HEIGHT);
        }

        static void InitializeGridMap()
        {
            GridMap.GetComponent<GridMap>().Initialize(PointI.Zero);
        }

        /// <summary>
        /// For CharacterView, it cleans up and forgets every spine wrapper first, so the dictionary
        /// keeps none for the old scene.
        /// </summary>
        static void InitializeViewObject(GameObject viewObject)
        {
            if (viewObject == CharacterView)
            {
                foreach (var t in spineCharacters.Values)
                {
                    t.Cleanup();
                }
                spineCharacters.Clear();
            }

            DestroyAllChildren(viewObject.transform);
        }

        static void DestroyAllChildren(Transform parentTransform)
        {
        }

        /// <summary>
        /// Captures the camera, the border, the grid, the three sprite layers and the characters in
        /// that order, and ApplyTownWorld restores them in the same order.
        /// </summary>
        static TownWorld ExtractTownWorld()
        {
            // 저장하고, 불러오는 과정에서 사용되는 에디터 데이터에 대한 구조체
            TownWorld townWorld = new TownWorld(atlases);
            townWorld.ExtractMainCameraInfo(MainCamera);
            townWorld.ExtractScreenBorderInfo(ScreenBorder);
            townWorld.ExtractGridMapInfo(GridMap.GetComponent<GridMap>());
            townWorld.ExtractTownSprite(FloorView, TownViewType.Floor);
            townWorld.ExtractTownSprite(UnderPropView, TownViewType.UnderProp);
            townWorld.ExtractTownSprite(PropView, TownViewType.Prop);
            townWorld.ExtractTownCharacter(CharacterView);
            return townWorld;
        }

        static void ApplyTownWorld(TownWorld townWorld)
        {
            townWorld.ApplyMainCameraInfo(MainCamera);
            townWorld.ApplyScreenBorderInfo(ScreenBorder);
            townWorld.ApplyGridMapInfo(GridMap.GetComponent<GridMap>());
            townWorld.ApplyTownSprite(FloorView, TownViewType.Floor);
            townWorld.ApplyTownSprite(UnderPropView, TownViewType.UnderProp);
            townWorld.ApplyTownSprite(PropView, TownViewType.Prop);
            townWorld.ApplyTownCharacter(CharacterView);
            // Refreshes the grid's movable state after everything from the file has been placed.
            UpdateMovableState();
        }
    }
}
