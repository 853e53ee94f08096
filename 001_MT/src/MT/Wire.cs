/*
 * Models electric wiring on the stage: setup collects wire, bulb, iron and battery cells and
 * spawns a view for each wire, shaped by its tracked neighbours. Matches and bomb blasts move wire
 * cells from the unlit set to the lit set, and bulbs or irons that report turning on join the lit
 * set too. FindPath lists wire routes from a bulb or iron to batteries, and CheckWireSetConnected
 * tells whether such a route is fully lit. After tiles are deployed, a coroutine repeatedly sends
 * spark waves outward from batteries through lit cells, then clears them wave by wave.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class Wire : Gimmick
    {
        public static readonly Color GREY = new Color(0.7f, 0.7f, 0.7f);
        public static readonly Color YELLOW = new Color(1f, 1f, 0f);

        public class WireTurnedOn : MessageBase
        {
            public PointI Cell;
        }

        public class TurnOnBattery : MessageBase
        {
            public PointI Cell;
        }

        /// <summary>
        /// Seconds between successive spark waves, both when lighting and clearing; the pause after
        /// a full sweep uses ALL_SPARK_SHOWING_INTERVAL.
        /// </summary>
        public const float SPARK_INTERVAL = 0.15f;
        public const float ALL_SPARK_SHOWING_INTERVAL = 0.5f;

        /// <summary>
        /// Neighbour order used when spreading sparks.
        /// </summary>
        private static readonly PointI[] DIRECTIONS = { PointI.Top, PointI.Bottom, PointI.Right, PointI.Left };

        public int InitialCellCount { get; protected set; }
        /// <summary>
        /// Unlit wires remaining; InitialCellCount takes this right after setup, while Count covers
        /// every tracked cell including bulbs, irons and batteries.
        /// </summary>
        public int CurrentCellCount => this.turnedOffWires.Count;
        public int Count { get { return this.cells.Count; } }

        /// <summary>
        /// Wire gimmick info is checked before the cell type, so a cell with both is treated only
        /// as a wire.
        /// </summary>
        protected override bool OnSetup()
        {
            this.wireViews.SetSize(this.stageData.Size);

            var turnedOffWirePoints = new List<PointI>();

            // create battery, bulb and wire
            foreach (var cell in this.stageData.Cells)
            {
                var gimmickInfo = this.stageData.GetGimmickInfo(cell, GimmickType.Wire);
                if (gimmickInfo != null)
                {
                    turnedOffWirePoints.Add(cell);

                    this.turnedOffWires.Add(cell);
                    this.cells.Add(cell);
                    continue;
                }

                var cellType = this.stageData.GetCellType(cell);
                if (cellType == CellType.Bulb)
                {
                    this.bulbs.Add(cell);
                    this.cells.Add(cell);
                }
                else if (cellType == CellType.Iron)
                {
                    this.irons.Add(cell);
                    this.cells.Add(cell);
                }
                else if (cellType == CellType.Battery)
                {
                    this.batteries.Add(cell);
                    this.cells.Add(cell);
                }
            }

            // Setup fails when there is nothing to power: no battery, or neither a bulb nor an
            // iron.
            if (this.cells.Count == 0 || this.batteries.Count == 0 || (this.bulbs.Count == 0 && this.irons.Count == 0))
            {
                return false;
            }

            // Views are spawned only after the scan, so AddWire sees every neighbour, including
            // ones later in stage order.
            foreach (var cell in turnedOffWirePoints)
            {
                AddWire(cell);
            }

            turnedOffWirePoints.Clear();

            this.InitialCellCount = this.CurrentCellCount;
            return true;
        }

        protected override void OnCleanup()
        {
            this.cells.Clear();
            this.turnedOffWires.Clear();
            this.turnedOnWires.Clear();
            this.bulbs.Clear();
            this.irons.Clear();
            this.batteries.Clear();

            foreach (var view in this.wireViews.RawList)
            {
                EntityPool<WireView>.Despawn(view);
            }
            this.wireViews.Clear();
        }

        [Handler]
        private void Handler(Tile.DestroyBegined msg)
        {
            // A match lights every wire cell in it at once; for a bomb only this tile's cell
            // counts.
            var match = msg.OrderEntity as Match;
            if (match != null)
            {
                foreach (var cell in match.Cells)
                {
                    if (this.wireViews[cell] != null)
                    {
                        TurnOnWire(cell);
                    }
                }
            }
            else
            {
                var bomb = msg.OrderEntity as Bomb;
                if (bomb != null)
                {
                    // isDestroyCompletely can't be considered yet at this point
                    if (!(msg.Tile is OverlayTile) && !(msg.Tile is LevelTile) && !(msg.Tile is CoffeeTile) ||
                         (msg.Tile is PinTile || msg.Tile is IceTile))
                    {
                        // Overlay, level and coffee tiles do not light the wire here, but pin and
                        // ice tiles do even if they are also one of those kinds.
                        TurnOnWire(msg.Cell);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a blasted cell lights its wire, in order: blocked and muffler cells
        /// never do; a fully destroyed cell always does; a cell whose tile is neither destroying
        /// nor invincible does not; an overlay or level target ordered by this same bomb does not
        /// unless it is pin or ice; a coffee target does not; anything else does.
        /// </summary>
        [Handler]
        private void Handler(Bomb.DestroyCell msg)
        {
            if (stageData.IsBlocked(msg.Cell))
            {
                // 터진 폭탄이 터문일 경우
                return;
            }

            // Muffler handles blasts on its own cells, so the wire beneath stays unlit.
            if (muffler.IsMufflerCell(msg.Cell))
            {
                return;
            }

            if (msg.IsDestroyCompletely)
            {
                TurnOnWire(msg.Cell);
                return;
            }

            var cellTile = this.grid.GetTile(msg.Cell);
            if (cellTile != null && cellTile.CurrentState != Tile.State.Destroying && cellTile.IsInvincibleTile() == false)
            {
                return;
            }

            if (msg.TargetTile != null)
            {
                if (!(msg.TargetTile is PinTile) && !(msg.TargetTile is IceTile))
                {
                    if (msg.TargetTile is OverlayTile || msg.TargetTile is LevelTile)
                    {
                        if (msg.TargetTile.OrderEntity == msg.Bomb)
                        {
                            return;
                        }
                    }
                }
            }

            if (msg.TargetTile is CoffeeTile)
            {
                return;
            }

            TurnOnWire(msg.Cell);
        }

        [Handler]
        private void Handler(BulbTile.TurnedOn msg)
        {
            TurnOnItem(msg.Cell);
        }

        [Handler]
        private void Handler(IronTile.TurnedOn msg)
        {
            TurnOnItem(msg.Cell);
        }

        [Handler]
        private void Handler(Stage.TileDeployed msg)
        {
            // Wire views are moved under the stage root found by path, skipping empty slots, and
            // the spark loop starts only once tiles are deployed.
            var stageRoot = GameObject.Find("2DRoot/Stage");
            foreach (var wireView in this.wireViews.RawList)
            {
                if (wireView != null)
                {
                    wireView.SetParent(stageRoot);
                }
            }

            this.sparkerChore = Chore.Execute(SparkChore);
        }

        [Managed] private Chore sparkerChore = null;

        /// <summary>
        /// Depth-first search from a bulb or iron that appends to paths every route ending at a
        /// battery. pathStack holds the current route; checkDirStack holds, per level plus one for
        /// the start, the last direction tried there: Zero, then Top, Bottom, Right, Left, after
        /// which the level is popped. A cell stays on the route only if it has a wire view or is
        /// another bulb or iron, and a neighbour already on the route is skipped. paths is appended
        /// to, not cleared.
        /// </summary>
        public void FindPath(PointI cell, ref List<List<PointI>> paths)
        {
            if (!bulbs.Contains(cell) && !irons.Contains(cell))
            {
                Debug.LogError("전구 / 전기차 타일이 아닙니다!!");
            }

            this.pathStack.Clear();
            this.checkDirStack.Clear();

            // The start cell is never pushed; this marker is its direction slot, and once it
            // passes Left with an empty route the search ends.
            this.checkDirStack.Push(PointI.Zero);

            var currentCell = cell;

            while (true)
            {
                if (this.pathStack.Count != 0)
                {
                    currentCell = this.pathStack.Peek();

                    // A battery needs at least one cell between it and the start; one directly
                    // beside the start has no wire view and is popped below. The copy enumerates
                    // the stack top-down, so a route runs battery first. Example: bulb B, wire W =
                    // B + Right, battery T = W + Right records [T, W].
                    if (this.batteries.Contains(currentCell) && 1 < this.pathStack.Count)
                    {
                        var newPath = new List<PointI>();

                        foreach (var c in this.pathStack)
                            newPath.Add(c);
                        
                        paths.Add(newPath);

                        this.pathStack.Pop();
                        this.checkDirStack.Pop();

                        continue;
                    }

                    // Off-grid cells and cells without a wire view are dropped, unless they are a
                    // bulb or iron other than the start, which a route may pass through.
                    if (!this.wireViews.IsInside(currentCell) || this.wireViews[currentCell] == null)
                    {
                        if (!(this.bulbs.Contains(currentCell) && currentCell != cell) &&
                            !(this.irons.Contains(currentCell) && currentCell != cell))
                        {
                            this.pathStack.Pop();
                            this.checkDirStack.Pop();

                            continue;
                        }
                    }
                }
                else
                {
                    currentCell = cell;
                }

                // Each branch advances the marker before pushing, so after the child level is
                // popped the next direction is tried; a neighbour already on the route just moves
                // the loop on.
                if (this.checkDirStack.Peek() == PointI.Zero)
                {
                    this.checkDirStack.Pop();
                    this.checkDirStack.Push(PointI.Top);

                    if (!this.pathStack.Contains(currentCell + PointI.Top))
                    {
                        this.checkDirStack.Push(PointI.Zero);
                        this.pathStack.Push(currentCell + PointI.Top);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (this.checkDirStack.Peek() == PointI.Top)
                {
                    this.checkDirStack.Pop();
                    this.checkDirStack.Push(PointI.Bottom);

                    if (!this.pathStack.Contains(currentCell + PointI.Bottom))
                    {
                        this.checkDirStack.Push(PointI.Zero);
                        this.pathStack.Push(currentCell + PointI.Bottom);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (this.checkDirStack.Peek() == PointI.Bottom)
                {
                    this.checkDirStack.Pop();
                    this.checkDirStack.Push(PointI.Right);

                    if (!this.pathStack.Contains(currentCell + PointI.Right))
                    {
                        this.checkDirStack.Push(PointI.Zero);
                        this.pathStack.Push(currentCell + PointI.Right);
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (this.checkDirStack.Peek() == PointI.Right)
                {
                    this.checkDirStack.Pop();
                    this.checkDirStack.Push(PointI.Left);

                    if (!this.pathStack.Contains(currentCell + PointI.Left))
                    {
                        this.checkDirStack.Push(PointI.Zero);
                        this.pathStack.Push(currentCell + PointI.Left);
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    // All four directions are done: an empty route means the start is exhausted,
                    // otherwise the dead end is popped.
                    if (this.pathStack.Count == 0)
                    {
                        break;
                    }

                    this.pathStack.Pop();
                    this.checkDirStack.Pop();
                }
            }
        }

        Wire.TurnOnBattery turnOnBattery = new TurnOnBattery();
        /// <summary>
        /// True when every non-battery cell in the list is lit; bulbs and irons count only after
        /// reporting turning on. On success TurnOnBattery is dispatched for the last battery in the
        /// list, or MinusOne if it has none; the message instance is reused.
        /// </summary>
        public bool CheckWireSetConnected(List<PointI> list)
        {
            PointI setBattery = PointI.MinusOne;

            foreach(var cell in list)
            {
                if (this.batteries.Contains(cell))
                {
                    setBattery = cell;
                }
                else if (!this.turnedOnWires.Contains(cell))
                {
                    return false;
                }
            }

            this.turnOnBattery.Cell = setBattery;
            this.turnOnBattery.Dispatch();

            return true;
        }

        /// <summary>
        /// Returns a copy.
        /// </summary>
        public List<PointI> GetTurnedOffWiresList()
        {
            return this.turnedOffWires.ToList();
        }

        public bool IsTurnedOffWire(PointI cell)
        {
            return this.turnedOffWires.Contains(cell);
        }

        public WireView GetWireView(PointI cell)
        {
            return this.wireViews[cell];
        }

        private HashSet<PointI> cells = new HashSet<PointI>();
        private HashSet<PointI> turnedOffWires = new HashSet<PointI>();
        private HashSet<PointI> turnedOnWires = new HashSet<PointI>();
        private HashSet<PointI> bulbs = new HashSet<PointI>();
        private HashSet<PointI> irons = new HashSet<PointI>();
        private HashSet<PointI> batteries = new HashSet<PointI>();

        /// <summary>
        /// Indexed by stage cell; only wire cells get a view, so a null entry means no wire there.
        /// </summary>
        private List2D<WireView> wireViews = new List2D<WireView>();

        /// <summary>
        /// Scratch stacks for FindPath, reset on every call.
        /// </summary>
        private Stack<PointI> pathStack = new Stack<PointI>();
        private Stack<PointI> checkDirStack = new Stack<PointI>();

        /// <summary>
        /// Spark state for one sweep: sparks maps each reached cell to its wave index and doubles
        /// as the visited set, currentSparks is the wave just lit and nextSparks the one to light
        /// next.
        /// </summary>
        private Dictionary<PointI, int> sparks = new Dictionary<PointI, int>();
        private HashSet<PointI> currentSparks = new HashSet<PointI>();
        private HashSet<PointI> nextSparks = new HashSet<PointI>();

        [Injection] private StageData stageData = null;
        [Injection] private Grid grid = null;
        [Injection] private Muffler muffler = null;

        /// <summary>
        /// Sets a flag for each tracked neighbour, so wires also connect visually to bulbs, irons
        /// and batteries. Example: a wire with a wire at NextTop and a battery at NextLeft gets Up
        /// | Left.
        /// </summary>
        private void AddWire(PointI cell)
        {
            WireDir dir = 0;

            if (this.cells.Contains(cell.NextTop))
            {
                dir |= WireDir.Up;
            }
            if (this.cells.Contains(cell.NextBottom))
            {
                dir |= WireDir.Down;
            }
            if (this.cells.Contains(cell.NextLeft))
            {
                dir |= WireDir.Left;
            }
            if (this.cells.Contains(cell.NextRight))
            {
                dir |= WireDir.Right;
            }

            var view = EntityPool<WireView>.Spawn(dir);
            view.Position = cell.ToVector2();
            this.wireViews[cell] = view;
        }

        /// <summary>
        /// Only an unlit wire changes state, so repeated hits on the same cell and non-wire cells
        /// do nothing.
        /// </summary>
        private void TurnOnWire(PointI cell)
        {
            if (this.turnedOffWires.Remove(cell))
            {
                if (this.turnedOnWires.Add(cell))
                {
                    this.wireViews[cell].TurnOn();

                    // A new message is created per call, unlike the reused TurnOnBattery.
                    var wireTurnedOnMsg = new WireTurnedOn();
                    wireTurnedOnMsg.Cell = cell;
                    wireTurnedOnMsg.Dispatch();
                }
            }
        }

        private void TurnOnItem(PointI cell)
        {
            if (this.turnedOnWires.Add(cell))
            {
                var wireTurnedOnMsg = new WireTurnedOn();
                wireTurnedOnMsg.Cell = cell;
                wireTurnedOnMsg.Dispatch();
            }
        }

        /// <summary>
        /// Ends at once if Scouter.IsActive() is true when it starts. Otherwise after one second it
        /// repeats: light a wave every SPARK_INTERVAL until none is left, hold
        /// ALL_SPARK_SHOWING_INTERVAL, clear waves in the same order, hold again. Example: three
        /// waves give 0.45 s lighting, 0.5 s hold, 0.45 s clearing and 0.5 s pause, 1.9 s per
        /// cycle.
        /// </summary>
        private IEnumerator SparkChore()
        {
            if (Scouter.IsActive())
            {
                yield break;
            }

            yield return WaitFor.GameSeconds(1.0f);

            while (true)
            {
                StartSparking();

                var sparkingIndex = 0;
                while (0 < this.nextSparks.Count)
                {
                    PlayNextSparks(sparkingIndex++);
                    yield return WaitFor.GameSeconds(SPARK_INTERVAL);
                }

                yield return WaitFor.GameSeconds(ALL_SPARK_SHOWING_INTERVAL);

                int removingIndex = 0;
                while (removingIndex < sparkingIndex)
                {
                    RemoveNextSparks(removingIndex++);
                    yield return WaitFor.GameSeconds(SPARK_INTERVAL);
                }

                yield return WaitFor.GameSeconds(ALL_SPARK_SHOWING_INTERVAL);
            }
        }

        /// <summary>
        /// Wave 0 is every lit cell next to a battery; batteries are not in the lit set, so they
        /// never spark.
        /// </summary>
        private void StartSparking()
        {
            this.sparks.Clear();
            this.currentSparks.Clear();
            this.nextSparks.Clear();

            foreach (var cell in this.batteries)
            {
                AddNextSparks(cell);
            }
        }

        /// <summary>
        /// Sparks the wave, records its index, then collects the next wave from lit neighbours not
        /// yet reached. Bulbs and irons have no view, so they show no spark but still pass the wave
        /// on.
        /// </summary>
        private void PlayNextSparks(int sparkingIndex)
        {
            foreach (var cell in this.nextSparks)
            {
                if (this.wireViews[cell] != null)
                {
                    this.wireViews[cell].SparkOn();
                }
            }

            foreach (var cell in this.nextSparks)
            {
                this.sparks.Add(cell, sparkingIndex);
            }

            this.currentSparks.Clear();
            this.currentSparks.AddRange(this.nextSparks);

            this.nextSparks.Clear();

            foreach (var curCell in this.currentSparks)
            {
                AddNextSparks(curCell);
            }
        }

        private void AddNextSparks(PointI point)
        {
            foreach (var d in DIRECTIONS)
            {
                var p = point + d;

                if (this.turnedOnWires.Contains(p) && !this.sparks.ContainsKey(p))
                {
                    this.nextSparks.Add(p);
                }
            }
        }

        /// <summary>
        /// Turns off every cell lit in the given wave.
        /// </summary>
        private void RemoveNextSparks(int removingIndex)
        {
            foreach (var pair in this.sparks)
            {
                if (pair.Value == removingIndex && this.wireViews[pair.Key] != null)
                {
                    this.wireViews[pair.Key].SparkOff();
                }
            }
        }
    }
}
