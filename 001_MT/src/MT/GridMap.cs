/*
 * Converts between world space and cell coordinates on a diamond-shaped isometric grid, tracks
 * which cells can be walked on, plans character paths, and computes sprite and character sorting
 * orders. Props register in static draw-order lists for the floor, under-prop and prop layers
 * through the add and remove methods, and those lists are shared by every GridMap; Initialize
 * clears them and rebuilds the cell grid. UpdateMovableState reads the lists to block cells.
 * CalcMovePath runs an A* search over a copy of the cells in which other characters also block,
 * then smooths the result with straight-line checks. UpdateSortingOrder sorts each list by
 * footprint overlap and writes consecutive sorting orders layer by layer, floor first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Rendering;
using Melvezo;

namespace MT {
    public class GridMap : MonoBehaviour {
        public enum TownObjectType {
            Sprite,
            Character
        }

        /// <summary>
        /// Per-cell walkability; a new cell starts movable, and UpdateMovableState and
        /// MakeMapForPathSearch switch cells off.
        /// </summary>
        public class Cell {
            public bool IsMovable;

            public Cell() {
                IsMovable = true;
            }


            /// <summary>
            /// Path search marks occupied cells on copies made here, so the live grid in Cells is
            /// left as it was.
            /// </summary>
            public Cell Clone() {
                return new Cell {
                    IsMovable = IsMovable
                };
            }
        }

        /// <summary>
        /// Grid footprint and draw-order record for one sprite or character, stored in the static
        /// draw-order lists and sorted by SortDrawOrder.
        /// </summary>
        public class TownObjectInfo {
            public TownObjectType Type;
            public string Name;
            public GameObject GameObject;
            /// <summary>
            /// Lowest cell of the footprint; CompareDrawOrder uses it together with MaxCell to
            /// decide which object is in front.
            /// </summary>
            public PointI MinCell;
            public PointI MaxCell;
            /// <summary>
            /// Tie-breaker used only when two objects share MinCell: the higher value is drawn in
            /// front.
            /// </summary>
            public int AncillaryOrder;
            /// <summary>
            /// Objects drawn before this one, rebuilt on every SortDrawOrder call from pairwise
            /// CompareDrawOrder results.
            /// </summary>
            public List<TownObjectInfo> Behinds = new List<TownObjectInfo>();
            /// <summary>
            /// Topological depth set by SortDrawOrder; -1 means not yet resolved, and objects still
            /// at -1 after sorting end up first in the list.
            /// </summary>
            public int Depth = -1;
        }

        public const float CELL_WIDTH = 1.0f;
        /// <summary>
        /// Cells are twice as wide as they are tall, which gives the 0.5 slopes used by the
        /// grid-line equations below.
        /// </summary>
        public const float CELL_HEIGHT = CELL_WIDTH / 2.0f;
        /// <summary>
        /// Length of one diamond edge, sqrt(0.5² + 0.25²) ≈ 0.559, for example from the bottom
        /// corner (0,0) of cell (0,0) to its right corner (0.5,0.25).
        /// </summary>
        private static readonly float CELL_UNIT_DISTANCE = Mathf.Sqrt(Mathf.Pow(CELL_WIDTH / 2.0f, 2) + Mathf.Pow(CELL_HEIGHT / 2.0f, 2));

        /// <summary>
        /// Large AncillaryOrder value; when something with this order shares MinCell with a
        /// lower-ordered sprite, CompareDrawOrder places it in front.
        /// </summary>
        public const int CHARACTER_DEFAULT_ANCILLARY_ORDER = 10000;
        private const int RANDOM_POSITION_MAX_TRY_COUNT = 10000;
        /// <summary>
        /// Upper bound on A* expansions in CalcMovePath; when it is reached, the search gives up
        /// with an empty path.
        /// </summary>
        private const int PATH_SEARCH_MAX_TRY_COUNT = 1000000;

        /// <summary>
        /// Cached layer roots, filled lazily by UpdateSortingOrder and ExtractGridInfoForEditor and
        /// reset by Initialize.
        /// </summary>
        private static GameObject floorView;
        private static GameObject underPropView;
        private static GameObject propView;
        private static GameObject characterView;

        /// <summary>
        /// Static lists, so every GridMap instance sees the same registered objects; characters are
        /// stored in propDrawOrder alongside props.
        /// </summary>
        private static List<TownObjectInfo> floorDrawOrder = new List<TownObjectInfo>();
        private static List<TownObjectInfo> underPropDrawOrder = new List<TownObjectInfo>();
        private static List<TownObjectInfo> propDrawOrder = new List<TownObjectInfo>();

        public List2D<Cell> Cells = new List2D<Cell>();

        /// <summary>
        /// World-space grid lines: the boundary where cell y equals o is y = 0.5x + 0.5o, and where
        /// cell x equals o it is y = -0.5x + 0.5o, which inverts TransCellToWorldCoord.
        /// </summary>
        private Func<float, int, float> posGridEq = (x, o) => 0.5f * x + o * 0.5f;
        private Func<float, int, float> negGridEq = (x, o) => -0.5f * x + o * 0.5f;
        
        
        public GridMap() {
        }


        /// <summary>
        /// Must run before props register, since it clears the static layer caches and draw-order
        /// lists and refills the grid with fresh movable cells.
        /// </summary>
        public void Initialize(PointI size) {
            floorView = null; underPropView = null; propView = null; characterView = null;
            floorDrawOrder.Clear(); underPropDrawOrder.Clear(); propDrawOrder.Clear();

            Cells.SetSize(size);
            Cells.FillNew<Cell>();

            // Portals are registered per prop in AddSpriteGridInfo, so they are all dropped here
            // along with the draw-order lists.
            new TownPortalModule.RemoveAllPortalCall().Dispatch();
        }


        public void InitializeMovableState() {
            foreach (var cell in Cells.RawList) {
                cell.IsMovable = true;
            }
        }


        /// <summary>
        /// Casts each axis to int, which truncates toward zero, so a fractional coordinate such as
        /// -0.5 becomes cell 0, and -1 stays -1.
        /// </summary>
        public PointI TransWorldToCellBaseCoord(Vector3 worldPos) {
            var pos = TransWorldToCellCoord(worldPos);
            return new PointI((int) pos.x, (int) pos.y);
        }


        /// <summary>
        /// Returns fractional cell coordinates; each axis stays -1 when the point lies on or above
        /// every grid line from 0 up to the grid size on that axis.
        /// </summary>
        public PointF TransWorldToCellCoord(Vector3 worldPos) {
            var result = new PointF(-1, -1);

            // Finds the first cell-x boundary line that lies above the point, then interpolates
            // linearly from the previous line; for world (0,0.25) this stops at i=1 with percent
            // 0.5, giving x = 0.5.
            for (int i = 0; i <= Cells.Size.x; ++i) {
                var y = negGridEq(worldPos.x, i);
                if (worldPos.y < y) {
                    var pastY = negGridEq(worldPos.x, i - 1);
                    var percent = (worldPos.y - pastY) / (y - pastY);
                    result.x = i - 1 + percent;
                    break;
                }
            }

            // Same scan for the cell-y axis, using the positive-slope lines.
            for (int i = 0; i <= Cells.Size.y; ++i) {
                var y = posGridEq(worldPos.x, i);
                if (worldPos.y < y) {
                    var pastY = posGridEq(worldPos.x, i - 1);
                    var percent = (worldPos.y - pastY) / (y - pastY);
                    result.y = i - 1 + percent;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The bottom corner of the diamond plus half a cell height; for cell (0,0) that is (0,0) +
        /// 0.25, giving (0,0.25).
        /// </summary>
        public Vector3 TransCellCenterToWorldCoord(PointI cellPos) {
            var pos = TransCellToWorldCoord(new PointF(cellPos.x, cellPos.y));
            return new Vector3(pos.x, pos.y + CELL_HEIGHT / 2.0f, 0f);
        }

        /// <summary>
        /// Intersects the two grid lines through the point, which gives world x = 0.5(cx - cy) and
        /// y = 0.25(cx + cy); for example, cell (1,0) maps to (0.5,0.25).
        /// </summary>
        public Vector3 TransCellToWorldCoord(PointF cellPos) {
            return CalcIntersectionFromTwoLine(
                CELL_WIDTH / 2.0f, cellPos.y * CELL_WIDTH / 2.0f,
                -CELL_WIDTH / 2.0f, cellPos.x * CELL_WIDTH / 2.0f
            );
        }

        public float CalcCellUnitDistance() {
            return CELL_UNIT_DISTANCE;
        }

        /// <summary>
        /// Returns world-independent cell-space waypoints that exclude the start and end at
        /// destination; the list is empty when the target is already there, when no route exists,
        /// or when the search limit is hit.
        /// </summary>
        public List<PointF> CalcMovePath(Character target, PointF destination) {
            var cellDestination = new PointI(destination);

            // Within the same cell no search is needed, so the exact destination is the only
            // waypoint.
            if (target.Position.Approximately(destination)) {
                // Do nothing
                return new List<PointF>();
            }

            if (target.CellPosition == cellDestination) {
                return new List<PointF> { destination };
            }

            // Other characters block their cells only on this copy, so the path avoids them
            // without altering Cells.
            var map = MakeMapForPathSearch(target);

            var openList = new List<PathSearchNode>();
            var closeList = new List<PathSearchNode>();

            var current = target.CellPosition;
            var startNode = new PathSearchNode {
                Position = current,
                Parent = PointI.MinusOne,
                GScore = 0,
                HScore = CalcHScore(current, cellDestination)
            };
            // The start node sits in the closed list with GScore 0, so CalcGScroe gives its
            // neighbours a score of 1 and it is never expanded again.
            closeList.Add(startNode);

            // Each pass expands the current cell, stops as soon as the destination enters the open
            // list, and otherwise moves the lowest G+H node to the closed list.
            for (int i = 0; i < PATH_SEARCH_MAX_TRY_COUNT; ++i) {
                UpdateOpenList(map, openList, closeList, current, cellDestination);

                // A blocked destination cell never enters the open list, so in that case the
                // search runs until the open list empties.
                var goalIndex = openList.FindIndex(x => x.Position == cellDestination);
                if (goalIndex != -1) {
                    closeList.Add(openList[goalIndex]);
                    return MakeFinalPath(map, closeList, target.Position, destination);
                }

                if (openList.Count == 0) {
                    Debug.LogWarning($"목적지까지 이동할 수 있는 경로가 없습니다.");
                    return new List<PointF>();
                }

                // Orders nodes by F = G + H so that index 0 is the next cell to expand.
                openList.Sort((a, b) => {
                    int aFScore = a.GScore + a.HScore;
                    int bFScore = b.GScore + b.HScore;
                    return aFScore.CompareTo(bFScore);
                });

                var currentNode = openList[0];
                current = currentNode.Position;
                closeList.Add(currentNode);
                openList.RemoveAt(0);
            }

            Debug.LogWarning($"최대 탐색 횟수를 초과하였습니다.");
            return new List<PointF>();
        }

        /// <summary>
        /// Samples up to RANDOM_POSITION_MAX_TRY_COUNT random cells; Random.Range with int bounds
        /// excludes the maximum, so samples stay inside the grid. Returns MinusOne when the
        /// character module is absent or no sample qualifies.
        /// </summary>
        public PointI GetRandomMovablePosition() {
            var characterModule = GameSystem.FindModule<CharacterViewModule>();
            if (characterModule == null) {
                return PointI.MinusOne;
            }

            for (int i = 0; i < RANDOM_POSITION_MAX_TRY_COUNT; ++i) {
                var randomPosition = new PointI(
                    UnityEngine.Random.Range(0, Cells.Size.x),
                    UnityEngine.Random.Range(0, Cells.Size.y)
                );
                // A cell qualifies only if it is walkable and no character stands on it or is
                // heading to it.
                if (Cells[randomPosition].IsMovable &&
                    characterModule.FindCharacterByCellPosition(randomPosition) == null &&
                    characterModule.FindCharacterByCellMoveDestination(randomPosition) == null) {
                    return randomPosition;
                }
            }

            return PointI.MinusOne;
        }

        /// <summary>
        /// Rebuilds walkability from scratch: every cell is reset to movable, then the footprints
        /// of active, non-movable props are blocked; floor-layer props are not considered.
        /// </summary>
        public void UpdateMovableState() {
            InitializeMovableState();

            var allProps = new List<Prop>();
            foreach (var item in underPropDrawOrder) {
                allProps.Add(item.GameObject.GetComponent<Prop>());
            }
            foreach (var item in propDrawOrder) {
                if (item.Type == TownObjectType.Character) {
                    // Character are determined by its own movement completed event
                    continue;
                }
                allProps.Add(item.GameObject.GetComponent<Prop>());
            }

            foreach(var prop in allProps) {
                // Inactive props do not block, so hiding a prop and calling this again frees its
                // cells.
                if (!prop.gameObject.activeSelf) {
                    continue;
                }
                if (prop.IsMovable) {
                    continue;
                }
                // The footprint runs from Bottom to Bottom + Size - 1 on each axis; for example,
                // Bottom (2,3) with Size (2,1) blocks (2,3) and (3,3).
                for (int i = prop.Bottom.x; i < prop.Bottom.x + prop.Size.x; ++i) {
                    for (int j = prop.Bottom.y; j < prop.Bottom.y + prop.Size.y; ++j) {
                        // Footprint cells outside the grid are skipped rather than indexed.
                        if (i < 0 || j < 0 || Cells.Width <= i || Cells.Height <= j) {
                            continue;
                        }

                        Cells[i, j].IsMovable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the prop's footprint to the static list for its layer; an unknown layer is
        /// logged and the prop is not recorded.
        /// </summary>
        public static void AddSpriteGridInfo(Common.TownViewType viewType, Prop prop) {
            switch(viewType) {
                case Common.TownViewType.Floor:
                    ExtractGridInfoFromPropData(floorDrawOrder, prop);
                    break;
                case Common.TownViewType.UnderProp:
                    ExtractGridInfoFromPropData(underPropDrawOrder, prop);
                    break;
                case Common.TownViewType.Prop:
                    ExtractGridInfoFromPropData(propDrawOrder, prop);
                    break;
                default:
                    Debug.LogError("Unexpected view type: " + viewType);
                    break;
            }

            // A prop with a connected map is also announced as a portal; RemoveSpriteGridInfo
            // withdraws it the same way.
            if (!prop.ConnectedMap.IsNullOrEmpty()) {
                new TownPortalModule.AddPortalCall {
                    Data = new TownPortalModule.PortalData {
                        GameObject = prop.gameObject,
                        ConnectedMap = prop.ConnectedMap,
                        IndicatorType = prop.IndicatorType
                    }
                }.Dispatch();
            }
        }

        /// <summary>
        /// Entries are matched by GameObject, not by name, so props that share a name are removed
        /// independently.
        /// </summary>
        public static void RemoveSpriteGridInfo(Common.TownViewType viewType, Prop prop) {
            switch (viewType) {
                case Common.TownViewType.Floor:
                    floorDrawOrder.Remove(x => x.GameObject == prop.gameObject);
                    break;
                case Common.TownViewType.UnderProp:
                    underPropDrawOrder.Remove(x => x.GameObject == prop.gameObject);
                    break;
                case Common.TownViewType.Prop:
                    propDrawOrder.Remove(x => x.GameObject == prop.gameObject);
                    break;
                default:
                    Debug.LogError("Unexpected view type: " + viewType);
                    break;
            }

            if (!prop.ConnectedMap.IsNullOrEmpty()) {
                new TownPortalModule.RemovePortalCall {
                    GameObject = prop.gameObject
                }.Dispatch();
            }
        }

        /// <summary>
        /// Searches the prop layer first, then the under-prop layer, then the floor, so the first
        /// name match in that order wins; List.Find returns null when no layer matches.
        /// </summary>
        public static TownObjectInfo FindSpriteGridInfo(string propName) {
            var info = propDrawOrder.Find(x => x.Name == propName);
            if (info != null) {
                return info;
            }

            info = underPropDrawOrder.Find(x => x.Name == propName);
            if (info != null) {
                return info;
            }

            return floorDrawOrder.Find(x => x.Name == propName);
        }

        /// <summary>
        /// Matches by Name; an existing entry keeps its Type and GameObject and only has its cells
        /// and AncillaryOrder updated.
        /// </summary>
        public static void AddOrChangeCharacterGridInfo(TownObjectInfo info) {
            var existing = propDrawOrder.Find(x => x.Name == info.Name);
            if (existing != null) {
                existing.MinCell = info.MinCell;
                existing.MaxCell = info.MaxCell;
                existing.AncillaryOrder = info.AncillaryOrder;
            }
            else {
                propDrawOrder.Add(info);
            }
        }

        public static void RemoveCharacterGridInfo(string name) {
            var existing = propDrawOrder.Find(x => x.Name == name);
            if (existing != null) {
                propDrawOrder.Remove(existing);
            }
        }

        /// <summary>
        /// Sorting orders are assigned consecutively across layers: with 3 floor and 2 under-prop
        /// entries, floor gets 0–2, under-prop 3–4, and prop-list index 0 gets 5.
        /// </summary>
        public static void UpdateSortingOrder(GameObject root, bool propAndCharacterOnly = false) {
            floorView = floorView ?? root.FindChild("FloorView");
            underPropView = underPropView ?? root.FindChild("UnderPropView");
            propView = propView ?? root.FindChild("PropView");

            // Nothing is sorted until all three layer roots are found under root.
            if (floorView == null || underPropView == null || propView == null) {
                return;
            }

            if (!propAndCharacterOnly) {
                SortDrawOrder(floorDrawOrder);
                ApplyDrawOrderToTownSprite(floorDrawOrder, 0);
            }

            // When only props and characters are re-sorted, the counts of the unsorted lower
            // layers are still used as the offset, so their orders are not overlapped.
            var floorCount = floorDrawOrder.Count;

            if (!propAndCharacterOnly) {
                SortDrawOrder(underPropDrawOrder);
                ApplyDrawOrderToTownSprite(underPropDrawOrder, floorCount);
            }

            var underPropCount = underPropDrawOrder.Count;

            SortDrawOrder(propDrawOrder);
            ApplyDrawOrderToTownSprite(propDrawOrder, floorCount + underPropCount);

            var viewModule = GameSystem.FindModule<CharacterViewModule>();
            if (viewModule != null) {
                // Characters share propDrawOrder with props and receive the same index-based
                // orders, so both interleave correctly.
                ApplyDrawOrderToTownCharacter(viewModule, propDrawOrder, floorCount + underPropCount);
            }
        }

        /// <summary>
        /// Rebuilds all three lists from the direct children of each layer root; every child is
        /// read as a Prop. The CharacterView root must also exist, or nothing is rebuilt.
        /// </summary>
        public static void ExtractGridInfoForEditor(GameObject root) {
            floorView = floorView ?? root.FindChild("FloorView");
            underPropView = underPropView ?? root.FindChild("UnderPropView");
            propView = propView ?? root.FindChild("PropView");
            characterView = characterView ?? root.FindChild("CharacterView");

            if (floorView == null || underPropView == null || propView == null || characterView == null) {
                return;
            }

            floorDrawOrder.Clear();
            ExtractGridInfoFromSpriteView(floorView.transform, floorDrawOrder);

            underPropDrawOrder.Clear();
            ExtractGridInfoFromSpriteView(underPropView.transform, underPropDrawOrder);

            propDrawOrder.Clear();
            ExtractGridInfoFromSpriteView(propView.transform, propDrawOrder);
        }

        /// <summary>
        /// Builds a copy of Cells in which each other character blocks its move destination if it
        /// has one, otherwise its current cell.
        /// </summary>
        private List2D<Cell> MakeMapForPathSearch(Character target) {
            var result = new List2D<Cell>();
            result.SetSize(Cells.Width, Cells.Height, (x, y) => Cells[x, y].Clone());

            var characterModule = GameSystem.FindModule<CharacterViewModule>();
            if (characterModule == null) {
                return result;
            }
            var characters = characterModule.GetCharacters();
            foreach (var character in characters) {
                if (character == target) {
                    continue;
                }

                if (character.CellMoveDestination != PointI.MinusOne) {
                    result[character.CellMoveDestination].IsMovable = false;
                }
                else {
                    result[character.CellPosition].IsMovable = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Value type: open-list entries cannot be changed in place, which is why UpdateOpenList
        /// swaps in a new node with Replace.
        /// </summary>
        public struct PathSearchNode {
            public PointI Position;
            public PointI Parent;
            public int GScore;
            public int HScore;
        }

        /// <summary>
        /// Looks at the four neighbours of current, skipping those off the map, blocked, or already
        /// closed; new ones are added with current as parent, and already-open ones are re-parented
        /// when reaching them through current costs less.
        /// </summary>
        private void UpdateOpenList(List2D<Cell> map, List<PathSearchNode> openList, List<PathSearchNode> closeList, PointI current, PointI cellDestination) {
            var canditates = new List<PointI>() {
                current.NextLeft,
                current.NextTop,
                current.NextBottom,
                current.NextRight
            };

            foreach (var candidate in canditates) {
                if (!map.IsInside(candidate) || !map[candidate].IsMovable ||
                    closeList.FindIndex(x=> x.Position == candidate) != -1) {
                    continue;
                }

                var nodeIndex = openList.FindIndex(x => x.Position == candidate);
                if(nodeIndex != -1) {
                    var node = openList[nodeIndex];
                    var gScore = CalcGScroe(closeList, current);
                    if (gScore < node.GScore) {
                        var newNode = new PathSearchNode {
                            Position = node.Position,
                            Parent = current,
                            GScore = gScore,
                            HScore = node.HScore
                        };
                        // Replaces the stored copy with the cheaper node, since changing the local
                        // struct copy would leave the list unchanged.
                        openList.Replace(node, newNode);
                    }
                }
                else {
                    var node = new PathSearchNode {
                        Position = candidate,
                        Parent = current,
                        GScore = CalcGScroe(closeList, current),
                        HScore = CalcHScore(candidate, cellDestination)
                    };
                    openList.Add(node);
                }
            }
        }

        /// <summary>
        /// The list passed in is the closed list, where current always lives; the result is the
        /// parent's G plus one step, so neighbours of the start get 1.
        /// </summary>
        private int CalcGScroe(List<PathSearchNode> openList, PointI parent) {
            var parentIndex = openList.FindIndex(x => x.Position == parent);
            if(parentIndex == -1) {
                // When start point,
                return 1;
            }
            else {
                return openList[parentIndex].GScore + 1;
            }
        }

        /// <summary>
        /// Manhattan distance to match the four-way moves; for example, (1,2) to (4,0) gives 3 + 2
        /// = 5.
        /// </summary>
        private int CalcHScore(PointI current, PointI destination) {
            return System.Math.Abs(destination.x - current.x) + System.Math.Abs(destination.y - current.y);
        }

        /// <summary>
        /// Follows Parent links back from the destination node to the root, building waypoints from
        /// the front: the last one is the exact end point and the others are cell centres (cell +
        /// 0.5). The start cell is not included.
        /// </summary>
        private List<PointF> MakeFinalPath(List2D<Cell> map, List<PathSearchNode> closeList, PointF start, PointF end) {
            var cellStart = new PointI(start);
            var cellEnd = new PointI(end);
            var currentNode = closeList.Find(x => x.Position == cellEnd);
            var result = new List<PointF>();
            while (true) {
                // Only the start node has MinusOne as parent; if the chain ends at any other cell,
                // the path is discarded and an empty list is returned.
                if(currentNode.Parent == PointI.MinusOne) {
                    if(currentNode.Position != cellStart) {
                        Debug.LogWarning("탐색한 경로가 올바르지 않습니다.");
                        result.Clear();
                    }
                    return OptimizePath(map, start, result);
                }
                // For example, start cell (0,0), destination (2.3,0.7) reached through (1,0) gives
                // [(1.5,0.5), (2.3,0.7)].
                result.Insert(0, result.Count == 0 ? end : PointF.FromBaseOffset(currentNode.Position, Vector2.one / 2.0f));
                currentNode = closeList.Find(x => x.Position == currentNode.Parent);
            }
        }

        /// <summary>
        /// Drops intermediate waypoints that can be skipped in a straight line; the start point is
        /// used only as the first anchor and is not part of the output unless the first waypoint is
        /// not in line of sight.
        /// </summary>
        private List<PointF> OptimizePath(List2D<Cell> map, PointF start, List<PointF> path) {
            var result = new List<PointF>();
            if (path.Count == 0) {
                return result;
            }
     
            var optimizeStart = start;
            var currentPoint = start;
            foreach (var linePoint in path) {
                // When the line from the anchor to this point is blocked, the last reachable point
                // becomes a waypoint and the new anchor; for [A,B,C] where C is blocked from the
                // start, the result is [B,C].
                if (IsMovablePath(map, new PointI(optimizeStart), new PointI(linePoint)) == false) {
                    result.Add(currentPoint);
                    optimizeStart = currentPoint;
                    currentPoint = linePoint;
                    continue;
                }
                currentPoint = linePoint;
            }
            // The final point is always kept, so a non-empty path always ends at the destination.
            result.Add(currentPoint);

            return result;
        }

        /// <summary>
        /// Collects the cells that a straight move between the two cells would cross, excluding
        /// both endpoints, and returns false if any of them is blocked on map.
        /// </summary>
        private bool IsMovablePath(List2D<Cell> map, PointI cellStart, PointI cellEnd) {
            var movableLine = new List<PointI>();

            var diff = new PointI(cellEnd.x - cellStart.x, cellEnd.y - cellStart.y);
            // Equal deltas include diff (0,0), so a same-cell check ends up here; that loop only
            // hits its skipped first step and returns true.
            if (diff.x == diff.y) {
                // 주 대각선 방향에 있는 경우
                int minX = System.Math.Min(cellStart.x, cellEnd.x);
                int minY = System.Math.Min(cellStart.y, cellEnd.y);
                for (int x = minX, y = minY; x <= System.Math.Max(cellStart.x, cellEnd.x); ++x, ++y) {
                    var current = new PointI(x, y);

                    if(current.x == minX && current.y == minY) {
                        // When start position
                        continue;
                    }

                    // A diagonal step also touches the two cells beside it; for (0,0) to (2,2) the
                    // collected cells are (0,1), (1,0), (1,1), (1,2) and (2,1).
                    movableLine.Add(new PointI(x - 1, y));
                    movableLine.Add(new PointI(x, y - 1));
                    if (current == cellStart || current == cellEnd) { 
                        continue; 
                    }
                    movableLine.Add(current);
                }
            } else if (System.Math.Abs(diff.x) == System.Math.Abs(diff.y)) {
                // 부 대각선 방향에 있는 경우
                int minX = System.Math.Min(cellStart.x, cellEnd.x);
                // On the anti-diagonal the walk starts at the lowest x and highest y and moves x
                // up and y down.
                int minY = System.Math.Max(cellStart.y, cellEnd.y);
                for (int x = minX, y = minY; x <= System.Math.Max(cellStart.x, cellEnd.x); ++x, --y) {
                    var current = new PointI(x, y);
                    
                    if (current.x == minX && current.y == minY) {
                        // When start position
                        continue;
                    }

                    // Side cells for this direction; for (0,2) to (2,0) the collected cells are
                    // (1,2), (0,1), (1,1), (2,1) and (1,0).
                    movableLine.Add(new PointI(x, y + 1));
                    movableLine.Add(new PointI(x - 1, y));
                    if (current == cellStart || current == cellEnd) {
                        continue;
                    }
                    movableLine.Add(current);
                }
            } else if (diff.x == 0) {
                for (int y = System.Math.Min(cellStart.y, cellEnd.y); y <= System.Math.Max(cellStart.y, cellEnd.y); ++y) {
                    var current = new PointI(cellStart.x, y);
                    if (current == cellStart || current == cellEnd) {
                        continue;
                    }
                    movableLine.Add(current);
                }
            } else if (diff.y == 0) {
                for (int x = System.Math.Min(cellStart.x, cellEnd.x); x <= System.Math.Max(cellStart.x, cellEnd.x); ++x) {
                    var current = new PointI(x, cellStart.y);
                    if (current == cellStart || current == cellEnd) {
                        continue;
                    }
                    movableLine.Add(current);
                }
            } else {
                // For any other direction, each cell in the bounding box is tested against two
                // lines parallel to the centre-to-centre segment, shifted a quarter cell height up
                // and down, so a corridor roughly half a cell tall is checked. A cell crossed by
                // both lines is added twice, which is harmless.
                for (int x = System.Math.Min(cellStart.x, cellEnd.x); x <= System.Math.Max(cellStart.x, cellEnd.x); ++x) {
                    for (int y = System.Math.Min(cellStart.y, cellEnd.y); y <= System.Math.Max(cellStart.y, cellEnd.y); ++y) {
                        var current = new PointI(x, y);
                        if (current == cellStart || current == cellEnd) {
                            continue;
                        }
                        var worldStart = TransCellCenterToWorldCoord(cellStart);
                        var worldEnd = TransCellCenterToWorldCoord(cellEnd);
                        var heightOffset = new Vector3(0, CELL_HEIGHT / 4.0f, 0);
                        if (CheckLinePenetrateCell(worldStart - heightOffset, worldEnd - heightOffset, current)) {
                            movableLine.Add(current);
                        }
                        if (CheckLinePenetrateCell(worldStart + heightOffset, worldEnd + heightOffset, current)) {
                            movableLine.Add(current);
                        }
                    }
                }
            }

            // Every collected cell lies inside the bounding box of the two endpoints, so indexing
            // map stays in range when both endpoints are on the grid.
            foreach(var cell in movableLine) {
                if(map[cell].IsMovable == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Treats the segment as an infinite line and reports whether it crosses one of the four
        /// diamond edges strictly between their corner x values, so touching only at a corner does
        /// not count.
        /// </summary>
        private bool CheckLinePenetrateCell(Vector3 startPos, Vector3 endPos, PointI targetCell) {
            var slope = (endPos.y - startPos.y) / (endPos.x - startPos.x);
            var intercept = startPos.y - startPos.x * slope;
            var cellWorldPos = TransCellCenterToWorldCoord(targetCell);

            var left = new Vector2(cellWorldPos.x - CELL_WIDTH / 2.0f, cellWorldPos.y);
            var right = new Vector2(cellWorldPos.x + CELL_WIDTH / 2.0f, cellWorldPos.y);
            var top = new Vector2(cellWorldPos.x, cellWorldPos.y + CELL_HEIGHT / 2.0f);
            var bottom = new Vector2(cellWorldPos.x, cellWorldPos.y - CELL_HEIGHT / 2.0f);

            // Bottom-left edge: the cell-x boundary line with intercept 0.5 times the cell x,
            // running from the left corner to the bottom corner.
            float slope0 = -0.5f;
            float intercept0 = targetCell.x * 0.5f;
            var intersectionPoint = CalcIntersectionFromTwoLine(slope, intercept, slope0, intercept0);
            if (left.x < intersectionPoint.x && intersectionPoint.x < bottom.x) {
                return true;
            }

            // Moving half a unit up gives the next cell-x boundary, the top-right edge from the
            // top corner to the right corner.
            intercept0 += 0.5f;
            intersectionPoint = CalcIntersectionFromTwoLine(slope, intercept, slope0, intercept0);
            if (top.x < intersectionPoint.x && intersectionPoint.x < right.x) {
                return true;
            }

            // Bottom-right edge: the cell-y boundary line from the bottom corner to the right
            // corner.
            slope0 = 0.5f;
            intercept0 = targetCell.y * 0.5f;
            intersectionPoint = CalcIntersectionFromTwoLine(slope, intercept, slope0, intercept0);
            if (bottom.x < intersectionPoint.x && intersectionPoint.x < right.x) {
                return true;
            }

            // Top-left edge from the left corner to the top corner.
            intercept0 += 0.5f;
            intersectionPoint = CalcIntersectionFromTwoLine(slope, intercept, slope0, intercept0);
            if (left.x < intersectionPoint.x && intersectionPoint.x < top.x) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Solves Ax + b = Cx + d for x. Parallel lines divide by zero, giving an infinite or NaN x
        /// that fails every range check above.
        /// </summary>
        private Vector2 CalcIntersectionFromTwoLine(float slopeA, float interceptA, float slopeB, float interceptB) {
            // y = Ax + b
            // y = Cx + d

            // x = (b - d) / (A - C)
            var x = -(interceptA - interceptB) / (slopeA - slopeB);
            var y = slopeA * x + interceptA;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Iterating a Transform visits only its direct children.
        /// </summary>
        private static void ExtractGridInfoFromSpriteView(Transform view, List<TownObjectInfo> data) {
            foreach (Transform eachProp in view) {
                var prop = eachProp.GetComponent<Prop>();
                ExtractGridInfoFromPropData(data, prop);
            }
        }

        /// <summary>
        /// MaxCell is Bottom + Size - 1 but never less than Bottom; for example, Bottom (2,3) with
        /// Size (3,2) gives (4,4), and Size (0,0) collapses to the single cell (2,3).
        /// </summary>
        private static void ExtractGridInfoFromPropData(List<TownObjectInfo> data, Prop prop) {
            data.Add(new TownObjectInfo() {
                Type = TownObjectType.Sprite,
                Name = prop.gameObject.name,
                GameObject = prop.gameObject,
                MinCell = prop.Bottom,
                MaxCell = new PointI(Math.Max(prop.Bottom.x, prop.Bottom.x + prop.Size.x - 1), Math.Max(prop.Bottom.y, prop.Bottom.y + prop.Size.y - 1)),
                AncillaryOrder = prop.AncillaryOrder
            });
        }

        /// <summary>
        /// Characters are skipped but still take up their list index, so sprite orders have gaps
        /// where characters sit and no two objects share an order.
        /// </summary>
        private static void ApplyDrawOrderToTownSprite(List<TownObjectInfo> data, int startOrder = 0) {
            for (int i = 0; i < data.Count; ++i) {
                if (data[i].Type != TownObjectType.Sprite) {
                    continue;
                }

                // The object must have a SortingGroup, because SetSortingOrder writes to it
                // directly.
                var order = startOrder + i;
                SetSortingOrder(data[i].GameObject, order);
            }
        }

        /// <summary>
        /// Characters are found by the Name stored in their entry; one the view module does not
        /// know is skipped.
        /// </summary>
        private static void ApplyDrawOrderToTownCharacter(CharacterViewModule viewModule, List<TownObjectInfo> data, int startOrder) {
            for (int i = 0; i < data.Count; ++i) {
                if (data[i].Type != TownObjectType.Character) {
                    continue;
                }

                var character = viewModule.FindCharacter(data[i].Name);
                if (character == null) {
                    continue;
                }

                character.SetSortingOrder(startOrder + i);
            }
        }

        /// <summary>
        /// Orders a list back to front: pairwise comparisons record which objects must be drawn
        /// behind which, depths are assigned topologically, and the list is sorted by depth.
        /// </summary>
        private static void SortDrawOrder(List<TownObjectInfo> data) {
            if (data.Count == 0) {
                return;
            }

            // Behinds and Depth persist on the shared info objects, so they must be cleared before
            // each sort.
            foreach (var info in data) {
                info.Behinds.Clear();
                info.Depth = -1;
            }

            // Compares each pair once; a result of 1 means the other object is drawn behind
            // current, -1 means the reverse, and 0 adds no constraint.
            for (int i = 0; i < data.Count; ++i) {
                var current = data[i];
                for (int j = i + 1; j < data.Count; ++j) {
                    var other = data[j];
                    var compare = CompareDrawOrder(current, other);
                    switch (compare) {
                        case 1:
                            current.Behinds.Add(data[j]);
                            break;

                        case -1:
                            other.Behinds.Add(current);
                            break;
                    }
                }
            }

            // Repeated passes resolve depths; an object with nothing behind it gets depth 1, and
            // one whose behind-objects all have depths gets their maximum plus one. For example, A
            // alone gets 1, B behind-of A gets 2, and C with A and B behind it gets 3.
            for (int i = 0; i < data.Count; ++i) {
                bool completed = true;
                foreach (var info in data) {
                    if (info.Depth != -1) {
                        continue;
                    }

                    if (info.Behinds.Count == 0) {
                        info.Depth = 1;
                    }
                    else {
                        // If any behind-object is unresolved, this object stays at -1 until a
                        // later pass; objects caught in a cycle never resolve.
                        int parentDepth = -1;
                        foreach (var behind in info.Behinds) {
                            if (behind.Depth == -1) {
                                completed = false;
                                parentDepth = -1;
                                break;
                            }
                            parentDepth = Math.Max(parentDepth, (behind.Depth + 1));
                        }
                        info.Depth = parentDepth;
                    }
                }

                // At most Count passes run; the loop stops early once a pass finds no unresolved
                // dependency.
                if (completed) {
                    break;
                }
            }

            // List.Sort is not stable, so objects with equal depth may change their relative order
            // between calls.
            data.Sort((a, b) => {
                return a.Depth.CompareTo(b.Depth);
            });
        }

        /// <summary>
        /// Returns 1 when a is drawn in front of b, -1 when b is in front of a, and 0 when neither
        /// is. Smaller cell coordinates sit lower on screen (world y is 0.25(cx + cy)), so they are
        /// drawn in front.
        /// </summary>
        private static int CompareDrawOrder(TownObjectInfo a, TownObjectInfo b) {
            if (a.MinCell == b.MinCell) {
                // Order is determined by its own render priority.
                return a.AncillaryOrder.CompareTo(b.AncillaryOrder);
            }

            // For example, a at (1,1)–(1,1) and b at (2,1)–(3,2) gives 1 < 2 and 1 ≤ 2, so b is
            // behind a.
            if (a.MinCell.x < b.MinCell.x && a.MinCell.y <= b.MaxCell.y ||
                a.MinCell.y < b.MinCell.y && a.MinCell.x <= b.MaxCell.x) {
                return 1;
            }

            if (b.MinCell.x < a.MinCell.x && b.MinCell.y <= a.MaxCell.y ||
                b.MinCell.y < a.MinCell.y && b.MinCell.x <= a.MaxCell.x) {
                return -1;
            }

            // Footprints that are not related on either axis get no ordering constraint.
            return 0;
        }

        /// <summary>
        /// Assumes the object carries a SortingGroup component.
        /// </summary>
        private static void SetSortingOrder(GameObject gameObject, int sortingOrder) {
            var sortingGroup = gameObject.GetComponent<SortingGroup>();
            sortingGroup.sortingOrder = sortingOrder;
        }
    }
}
