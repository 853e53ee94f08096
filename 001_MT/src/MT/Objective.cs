/*
 * Base for stage goals. OnSetup stores the info and sprite, asks the subclass to refresh its
 * counts, and creates the UI item. Subclasses count progress from destroy messages and then send
 * Changed and Completed. For the auto player, each subclass fills ObjectivePriorityList with
 * target cells and scores cells through the generic helpers. Create and GetSprite map an objective
 * type to a subclass and to its sprite.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// Subclasses set their own counts before calling base.OnSetup, because OnSetup runs
    /// UpdateObjective.
    /// </summary>
    public abstract class Objective : ResettableEntity<ObjectiveInfo>
    {
        // Data
        public ObjectiveInfo Info;
        /// <summary>
        /// Recomputed from GetSceneObjectiveCount each time the active area changes.
        /// GetCurrentSceneProgress uses it as the baseline.
        /// </summary>
        protected int SceneTotalObjectiveCount;
        protected int SceneIndex;
        /// <summary>
        /// Only written through Progress, which clamps it.
        /// </summary>
        private float progress;

        [Injection] protected Grid      Grid;
        /// <summary>
        /// UI parent under which SetupObjectiveItem spawns the objective item.
        /// </summary>
        [SceneObject("UIRoot/StageCanvas/InfoPanel/Objective/ObjectiveGroup")] private RectTransform objectiveGroup;

        #region Method
        public abstract List<List<PointI>> GetObjectiveTargets();
        public abstract Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType);
        protected abstract void UpdateObjective();            // 잔여 목표 수 갱신

        // Message
        private Changed changedMsg = new Changed();
        /// <summary>
        /// Both message objects are reused on every dispatch, and their Objective field is
        /// overwritten each time.
        /// </summary>
        private Completed completedMsg = new Completed();

        /// <summary>
        /// The inner lists are cleared and kept between passes rather than replaced, so an index
        /// stays valid once its list has been added.
        /// </summary>
        protected List<List<PointI>> ObjectivePriorityList = new List<List<PointI>>();  // Tile을 잡을 때 우선순위리스트, Grid의 GetRandomTileForObjective에서 활용
        protected HashSet<SpawnTile> ObjectiveSpawnTile  = new HashSet<SpawnTile>(); // 타겟타일이 스폰타일일 경우 스폰할 수 있는 SpawnTile Type


        #region IResettableEntity
        protected Objective()
        {
        }
        /// <summary>
        /// 이번 에피소드에서 완료했는가
        /// </summary>
        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// 해당 씬에서 완료했는가
        /// </summary>
        public virtual bool IsCompletedOnScene
        {
            get
            {
                // With the base GetSceneObjectiveCount, which returns 0, any subclass that does
                // not override it is always reported as done for the scene.
                return IsCompleted || GetSceneObjectiveCount(FindOptions.WithoutNextSceneArea) == 0;
            }
        }

        /// <summary>
        /// 스프라이트
        /// </summary>
        public Sprite Sprite { get; protected set; }

        /// <summary>
        /// 목표 총 갯수
        /// </summary>
        public int RemainCount { get; protected set; }

        /// <summary>
        /// 진행도
        /// </summary>
        public float Progress
        {
            get { return progress; }
            // For example, 1.2 is stored as 1 and -0.1 is stored as 0.
            protected set { progress = Mathf.Clamp(value, 0f, 1f); }
        }

        public ObjectiveItem TargetItem { get; set; }

        /// <summary>
        /// 결과
        /// </summary>
        public ObjectiveResult Result
        {
            get
            {
                // A new snapshot is built on each read, so later changes do not alter a result
                // already taken.
                return new ObjectiveResult()
                {
                    Info = Info,
                    IsCompleted = IsCompleted,
                    RemainCount = RemainCount
                };
            }
        }
        #endregion

        /// <summary>
        /// SetupObjectiveItem runs after UpdateObjective, so RemainCount and Progress are already
        /// set when the item receives this objective.
        /// </summary>
        protected override bool OnSetup(ObjectiveInfo info)
        {
            Info = info;
            Sprite = GetSprite(info);

            UpdateObjective();
            SetupObjectiveItem();

            return true;
        }

        protected override void OnCleanup()
        {
            // The inner lists are emptied before the outer list is dropped, and any reference
            // handed out earlier is left empty.
            ClearTargetLists();
            ObjectivePriorityList.Clear();
            ObjectiveSpawnTile.Clear();

            TargetItem = null;
        }

        [Handler]
        protected virtual void Handler(Grid.ActiveAreaChanged msg)
        {
            // Uses FindOptions.None, so the baseline includes the whole grid, unlike
            // IsCompletedOnScene, which leaves out the next scene area.
            SceneTotalObjectiveCount = GetSceneObjectiveCount(FindOptions.None);
        }

        [Handler]
        private void Handler(StageDirectorModule.SceneIndexChanged msg)
        {
            SceneIndex = msg.SceneIndex;
        }
        #endregion //Method

        #region Method(Static)
        /// <summary>
        /// 목표 타입에 맞는 클래스를 생성
        /// </summary>
        public static Objective Create(Common.ObjectiveType objectiveType)
        {
            // Color and Group both map to ColorObjective. Any other unlisted type throws
            // ArgumentOutOfRangeException.
            switch (objectiveType)
            {
                case Common.ObjectiveType.Color:
                case Common.ObjectiveType.Group:
                    return new ColorObjective();
                case Common.ObjectiveType.Cherry:
                    return new CherryObjective();
                case Common.ObjectiveType.Box:
                    return new BoxObjective();
                case Common.ObjectiveType.Dye:
                    return new DyeObjective();
                case Common.ObjectiveType.Icecream:
                    return new IcecreamObjective();
                case Common.ObjectiveType.Pudding:
                    return new PuddingObjective();
                case Common.ObjectiveType.FlowerPot:
                    return new FlowerPotObjective();
                case Common.ObjectiveType.Gemstone:
                    return new GemstoneObjective();
                case Common.ObjectiveType.Button:
                    return new ButtonObjective();
                case Common.ObjectiveType.Coffee:
                    return new CoffeeObjective();
                case Common.ObjectiveType.BombBalloon:
                    return new BombBalloonObjective();
                case Common.ObjectiveType.Bulb:
                    return new BulbObjective();
                case Common.ObjectiveType.Ice:
                    return new IceObjective();
                case Common.ObjectiveType.Pin:
                    return new PinObjective();
                case Common.ObjectiveType.Bomb:
                    return new BombObjective();
                case Common.ObjectiveType.Muffler:
                    return new MufflerObjective();
                case Common.ObjectiveType.Balloon:
                    return new BalloonObjective();
                default : throw new ArgumentOutOfRangeException();
            }
        }

        public static Sprite GetSprite(ObjectiveInfo info)
        {
            // Every sprite comes from Resources. Group needs StageData for its colour and returns
            // null without it. Bomb takes its file name from BombObjective. Most other types use
            // their lowercased name, so Muffler loads "Tile/muffler".
            switch (info.ObjectiveType)
            {
                case Common.ObjectiveType.Color:
                    return Resources.Load<Sprite>("Tile/Color_" + (TileColor)info.ObjectiveColor);
                case Common.ObjectiveType.Group:
                    // 해당 그룹에 해당하는 스프라이트로 교체
                    var stageData = EntitySystem.Get<StageData>();
                    if (stageData == null)
                    {
                        return null;
                    }
                    return Resources.Load<Sprite>("Tile/Color_" + stageData.GetGroupColor(info.ObjectiveColor));
                case Common.ObjectiveType.Dye:
                    return Resources.Load<Sprite>("Tile/cover_dye");
                case Common.ObjectiveType.Bomb:
                    string spriteFileName = BombObjective.GetSpriteFileName(info);
                    return Resources.Load<Sprite>($"Stage/BombObjective/{spriteFileName}");
                case Common.ObjectiveType.Cherry:
                case Common.ObjectiveType.Box:
                case Common.ObjectiveType.Icecream:
                case Common.ObjectiveType.Pudding:
                case Common.ObjectiveType.FlowerPot:
                case Common.ObjectiveType.Gemstone:
                case Common.ObjectiveType.Button:
                case Common.ObjectiveType.Coffee:
                case Common.ObjectiveType.BombBalloon:
                case Common.ObjectiveType.Bulb:
                case Common.ObjectiveType.Ice:
                case Common.ObjectiveType.Pin:
                case Common.ObjectiveType.Muffler:
                case Common.ObjectiveType.Balloon:
                    return Resources.Load<Sprite>("Tile/" + info.ObjectiveType.ToString().ToLower());
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public virtual float GetCurrentSceneProgress()
        {
            // For example, with a baseline of 8 and 2 still present, the result is 1 - 2/8 = 0.75.
            // A baseline of 0 returns 1 instead of dividing by zero.
            if (SceneTotalObjectiveCount == 0)
            {
                return 1f;
            }
            return 1f - (GetSceneObjectiveCount(FindOptions.None) / (float)SceneTotalObjectiveCount);
        }

        /// <summary>
        /// 목표타일 스폰 가능 타일과 일치하는지 검사.
        /// </summary>
        /// <param name="gen"></param>
        /// <returns></returns>
        public bool IsObjectiveSpawnGenerator(Generator gen)
        {
            // An objective with no spawn tile types never matches a generator.
            if (ObjectiveSpawnTile.Count == 0)
            {
                return false;
            }

            // Returns true as soon as the generator can spawn any one of the registered types.
            foreach (var item in this.ObjectiveSpawnTile)
            {
                if (gen.IsSpawn(item))
                    return true;
            }
            return false;
        }
        #endregion Method(Static)

        #region Util
        #region Piece Util
        public virtual float GetPieceProgress()
        {
            return Progress;
        }

        public virtual int GetPieceCount()
        {
            return RemainCount;
        }
        #endregion //Piece Util
        /// <summary>
        /// Takes the item from PrefabPool under objectiveGroup and activates it before binding, and
        /// keeps it as TargetItem.
        /// </summary>
        protected virtual void SetupObjectiveItem()
        {
            GameObject    instance = PrefabPool.Spawn("UI/ObjectiveItem", objectiveGroup);
            instance.SetActive(true);
            ObjectiveItem item     = instance.GetComponent<ObjectiveItem>();
            item.SetObjective(this);
            TargetItem = item;
        }

        // ------------------------------------------------------------------------------------------------ //
        // ObjectivePriority List 관련 util
        // ------------------------------------------------------------------------------------------------ //
        protected void DispatchChanged()
        {
            // The same message instance is dispatched each time, with this objective as its
            // sender.
            changedMsg.Objective = this;
            changedMsg.Dispatch(null);
        }

        protected void DispatchCompleted()
        {
            completedMsg.Objective = this;
            completedMsg.Dispatch(null);
        }

        /// <summary>
        /// A list is appended only when index equals the current count. A smaller index reuses the
        /// cleared list, and a larger index logs an error and adds nothing. For example, on an
        /// empty list AddTargetList(0) adds index 0, and later calls reuse it.
        /// </summary>
        protected void AddTargetList(int index)
        {
            if (ObjectivePriorityList.Count == index)
            {
                ObjectivePriorityList.Add(new List<PointI>());
            }
            else if (ObjectivePriorityList.Count < index)
            {
                Debug.LogError("목표 우선순위 리스트에서 허용되지 않는 위치에 리스트 생성");
            }
        }

        protected void ClearTargetLists()
        {
            foreach (var targetList in ObjectivePriorityList)
            {
                targetList.Clear();
            }
        }
        #endregion //Util
        /// <summary>
        /// Direct hits are scored first. Both helpers add only missing keys, so a direct score wins
        /// over a side-effect score for the same cell.
        /// </summary>
        protected Dictionary<PointI, AutoPlay.Score> GetScoreByHit<T>(List<PointI> cells, DestroyType dType, T test)
        {
            var dic = new Dictionary<PointI, AutoPlay.Score>();
            GetDirectHitScore(dic, cells, test);
            GetSideEffectScore(dic, cells, dType, test);                // 부가효과에 대한 점수
            return dic;
        }
        /// <summary>
        /// Cells scored None are skipped, and the first score stored for a cell is kept.
        /// </summary>
        protected virtual void GetDirectHitScore<T>(Dictionary<PointI, AutoPlay.Score> scoreCells, List<PointI> cells, T test)
        {
            foreach (var cell in cells)
            {
                AutoPlay.Score type = GetScoreType(test, cell);
                if (type == AutoPlay.Score.None)
                {
                    continue;
                }
                if (!scoreCells.ContainsKey(cell))
                {
                    scoreCells.Add(cell, type);
                }
            }
        }

        /// <summary>
        /// A cell receives its own score type if any Tile in EntitySystem returns true from
        /// IsDestroyableBySideTile. The work grows with tiles × cells.
        /// </summary>
        protected virtual void GetSideEffectScore<T>(Dictionary<PointI, AutoPlay.Score> scoreCells, List<PointI> cells, DestroyType dType, T test)
        {
            foreach (var dTile in EntitySystem.Enumerable<Tile>())
            {
                foreach (var cell in cells)
                {
                    AutoPlay.Score type = GetScoreType(test, cell);
                    if (type != AutoPlay.Score.None && dTile.IsDestroyableBySideTile(dTile, dTile.Cell, dType, this))
                    {
                        if (!scoreCells.ContainsKey(cell))
                        {
                            scoreCells.Add(cell, type);
                        }
                    }
                }
            }
        }

        protected Dictionary<PointI, AutoPlay.Score> CalculateScoreWithObjectiveTargets(List<PointI> cells)
        {
            // A cell found in any priority list is scored Objective once, however many lists
            // contain it.
            List<List<PointI>> itemBoxTargetPriorities = GetObjectiveTargets();
            Dictionary<PointI, AutoPlay.Score> dic     = new Dictionary<PointI, AutoPlay.Score>();
            foreach (var itemBoxTargetPriority in itemBoxTargetPriorities)
            {
                foreach (var cell in cells)
                {
                    if (itemBoxTargetPriority.Contains(cell) && !dic.ContainsKey(cell))
                    {
                        dic.Add(cell, AutoPlay.Score.Objective);
                    }
                }
            }
            return dic;
        }


        /*
         * 각각 cell에 대한 점수타입 검색
         * Tile - test는 기본적으로 같은 종류여부, Overlay - Container를 찾는 용도, Type - 타일 타입 일치여부
         */
        protected AutoPlay.Score GetScoreType<T>(T test, PointI cell)
        {
            // The branch follows the static type argument T, so a test tile must be passed as Tile
            // to reach the tile branch. A matching tile scores Objective. A container whose
            // visible content matches scores Destory. Hiding containers pass null as their
            // content.
            if (typeof (T) == typeof (Tile))
            {
                // 타일인 경우 - 같은 종류여부 체크
                Tile targetType = test as Tile;
                Tile gridType = Grid.GetTile(cell);
                if (targetType != null && gridType != null)     // 모두 타일임에도 불구하고 일치하지 않는 경우 - 스폰특수타일, 그리드에 타일이 없는 경우는 None(0)
                {
                    bool sameKind = targetType.IsSameKindOfTarget(gridType);
                    if (sameKind)   // Pudding - PuddingTile(==Tile) - PuddingTile
                    {
                        return AutoPlay.Score.Objective;
                    }
                    else if (gridType is ContainableOverlayTile)
                    {
                        ContainableOverlayTile overlay = gridType as ContainableOverlayTile;
                        if (targetType.IsSameKindOfTarget(overlay.GetContainTile()))   // Pudding - PuddingTile(==Tile) - CherryTile - PuddingTile
                        {
                            return AutoPlay.Score.Destory;
                        }
                    }
                }
            }
            else if (typeof (T) == typeof (Type))
            {
                // 타입인 경우 - 타일 타입 체크
                Type testType = test as Type;
                Tile gridType = Grid.GetTile(cell);
                if (testType != null && gridType != null)     // 모두 타일임에도 불구하고 일치하지 않는 경우 - 스폰특수타일, 그리드에 타일이 없는 경우는 None(0)
                {
                    // Requires an exact runtime type match, so a subclass of testType scores None.
                    return testType == gridType.GetType() ? AutoPlay.Score.Objective : AutoPlay.Score.None;
                }
            }
            return AutoPlay.Score.None;
        }

        /// <summary>
        /// Subclasses override this so that IsCompletedOnScene and scene progress count real
        /// pieces.
        /// </summary>
        protected virtual int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
        {
            return 0;
        }

        #region Message
        /// <summary>
        /// Objective is filled in just before each dispatch.
        /// </summary>
        public class ObjectiveMessageBase : MessageBase
        {
            public Objective Objective;
        }

        public class Changed : ObjectiveMessageBase
        {
        }

        public class Completed : ObjectiveMessageBase
        {
        }
        #endregion //Message
    }
}
