/*
 * Abstract base for board cells that create new tiles whenever their cell can take one. In Ready
 * it listens for grid and tile messages that may free its cell (a drop out of it, a swap, an
 * unlock, a destroy, an exile, a portal warp), and each one funnels through SwitchToSpawn. Spawn
 * locks the cell, waits out the drop delay, unlocks it and calls OnSpawn. Subclasses implement
 * OnSpawn by calling Deploy, which builds a tile through Spawn, drops it into the cell and
 * dispatches Spawned. Subclasses must set Cell and call Fsm.Setup in their own Setup before any of
 * this runs.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Requires the injected fields to be filled before Setup; Update only drives the state
    /// machine.
    /// </summary>
    public abstract class Generator : Melvezo.EntityBase
    {
        //enums
        protected enum State
        {
            Ready,
            Spawn,
        }

        //properties
        public Melvezo.PointI Cell { get; protected set; }

        //messages
        public class Setuped : Melvezo.MessageBase
        {
            public Generator Generator;
        }
        public class Spawned : Melvezo.MessageBase
        {
            public Generator Generator;
            public Tile Tile;
        }

        //injections
        [Melvezo.Injection]
        protected Grid Grid;
        [Melvezo.Injection]
        private StageData stageData;
        [Melvezo.Injection]
        private DifficultyController difficultyController;
        [Melvezo.Injection]
        private Gravity gravity;
        [Melvezo.Injection]
        private Stage stage;

        /// <summary>
        /// Subclasses start this machine in Ready during their Setup.
        /// </summary>
        protected Melvezo.FSM<State> Fsm = new Melvezo.FSM<State>();

        /// <summary>
        /// A single message instance is reused, so its Generator and Tile fields are overwritten on
        /// every deploy.
        /// </summary>
        private Spawned spawnedMsg = new Spawned();
        /// <summary>
        /// The last tile this generator deployed, used to recognise back-to-back deploys in the
        /// BeginDrop handler.
        /// </summary>
        private Tile lastDeployTile;
        /// <summary>
        /// The tile last seen sitting in Cell, used by the Swapped handler to notice when that tile
        /// is swapped away.
        /// </summary>
        private Tile lastContainedTile;
        private float lastDeployTime;
        private bool isContinuousDeploy;

		public override void Update()
		{
			Fsm.Update();
		}

		protected override void OnCleanup()
        {
            Fsm.Cleanup();
            lastDeployTile = null;
            lastContainedTile = null;
        }

        [Melvezo.FSMAttribute]
        private void Ready(Melvezo.BeginState e)
        {
            // Entering Ready clears the back-to-back flag, records the tile now in the cell and
            // tries to spawn at once, so a cell that is still empty refills without waiting for a
            // message.
            isContinuousDeploy = false;
            lastContainedTile = Grid.GetTile(Cell);
            SwitchToSpawn();
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(StageDomain.Initialized msg)
        {
            SwitchToSpawn();
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.BeginDrop msg)
        {
            if (msg.FromCell != Cell)
            {
                return;
            }

            // If the tile leaving is the one just deployed here, Spawn subtracts the time since
            // that deploy from its wait, so a column fills at a steady pace.
            isContinuousDeploy = msg.Tile == lastDeployTile;
            SwitchToSpawn();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Swapped msg)
        {
            // When the remembered tile is swapped out, a spawn is tried only if the cell is left
            // empty and unlocked; a swap that brings a tile into the cell just updates the
            // remembered tile.
            if (msg.Tile == lastContainedTile)
            {
                var cellTile = Grid.GetTile(Cell, false);
                var isLocked = Grid.IsLocked(Cell);
                if (cellTile == null && isLocked == false)
				{
                    SwitchToSpawn();
                }
			}
            else if (msg.Tile.Cell == Cell)
            {
                lastContainedTile = msg.Tile;
            }
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Grid.Unoccupied msg)
        {
            if (msg.Cell != Cell)
			{
                return;
			}
            SwitchToSpawn();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Grid.Unlocked msg)
        {
            if (msg.Cell != Cell)
            {
                return;
            }
            SwitchToSpawn();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Destroyed msg)
        {
            var containableOverlayTile = msg.Tile as ContainableOverlayTile;
            // Only a tile that covered this cell and is fully gone counts; a containable overlay
            // that still holds a tile keeps the cell filled, so no spawn is tried.
            if (msg.Tile.IsIncluedeCell(Cell)
                && !msg.StillAlive)
            {
                if (containableOverlayTile == null
                    || containableOverlayTile.ContainTileRaw == null)
                {
                    SwitchToSpawn();
                }
            }
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Exiled msg)
        {
            if (msg.Tile.IsIncluedeCell(Cell) == false)
            {
                return;
            }
            SwitchToSpawn();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Portal.Warped msg)
        {
            if (msg.WarpIn != Cell)
            {
                return;
            }
            SwitchToSpawn();
        }

        private void SwitchToSpawn()
        {
            // Every Ready handler passes through this guard, so IsSpawnable alone decides whether
            // Spawn is entered.
            if (IsSpawnable() == false)
            {
                return;
            }
            Fsm.SwitchTo(State.Spawn);
        }

        [Melvezo.FSMAttribute]
        private void Spawn(Melvezo.BeginState e)
        {
            // The cell stays locked by this generator for the whole wait, so nothing else settles
            // into it before the new tile arrives.
            Grid.Lock(Cell, this);
        }

        [Melvezo.FSMAttribute]
        private IEnumerator Spawn(Melvezo.Updating e)
        {
            // For example, with a DropDelay of 0.1 and 0.02 s already in the state, the wait is
            // 0.08; on a back-to-back deploy made 0.05 s ago it drops to 0.03; zero or less skips
            // waiting.
            var wait = MT.Model.StageOptions.DropDelay - Fsm.StateElapsedTime;
            if (isContinuousDeploy)
            {
                wait -= Time.time - lastDeployTime;
            }
            if (wait > 0f)
            {
                yield return Melvezo.WaitFor.GameSeconds(wait);
            }

            // The cell is released before OnSpawn deploys. Returning to Ready re-runs its entry
            // step, which records the new tile and spawns again only if IsSpawnable still holds.
            Grid.Unlock(Cell, this);
            OnSpawn();
            Fsm.SwitchTo(State.Ready);
        }

		//customs
		protected abstract void OnSpawn();

        /// <summary>
        /// Needs the cell empty and Grid.IsLocked(Cell, this) false; subclasses may add conditions.
        /// </summary>
        public virtual bool IsSpawnable()
        {
            return Grid.IsEmpty(Cell) && (Grid.IsLocked(Cell, this) == false);
        }

        /// <summary>
        /// Reports whether this generator can produce the given kind; the base produces no special
        /// kind, and subclasses override it.
        /// </summary>
        public virtual bool IsSpawn(SpawnTile spawnTile)
        {
            return false;
        }

        protected void Deploy(SpawnTile spawnTile)
        {
            // Once the stage is finished, any requested kind is replaced with a random color tile.
            if (stage.IsFinished)
            {
                spawnTile = SpawnTile.Color;
            }

            // Spawn may return null; the deploy time is recorded anyway, but no tile is placed and
            // no message is sent.
            lastDeployTile = Spawn(spawnTile);
            lastDeployTime = Time.time;

            if (lastDeployTile != null)
            {
                // The tile starts one step against gravity from the cell: with Cell (3,5) and
                // gravity direction (0,-1) it starts at (3,6) and fades in as it drops.
                lastDeployTile.Deploy(Cell, Cell - gravity.GetGravityDir(Cell), MT.Model.StageOptions.InitialVeloecity, 0f, DropAnimation.Option.FadeIn);
                spawnedMsg.Generator = this;
                spawnedMsg.Tile = lastDeployTile;
                spawnedMsg.Dispatch();
            }
        }

        /// <summary>
        /// Maps a SpawnTile kind to a new tile. Plain Color takes its color from the difficulty
        /// controller, Group1 to Group6 take theirs from stageData.GetGroupColor(1..6), and any
        /// other value throws.
        /// </summary>
        protected Tile Spawn(SpawnTile spawnTile)
        {
            switch (spawnTile)
            {
                case SpawnTile.Color:
                    return ColorTile.Spawn(difficultyController.GetRandomColor());
                case SpawnTile.ColorRed:
                    return ColorTile.Spawn(TileColor.Red);
                case SpawnTile.ColorGreen:
                    return ColorTile.Spawn(TileColor.Green);
				case SpawnTile.ColorBlue:
					return ColorTile.Spawn(TileColor.Blue);
				case SpawnTile.ColorCyan:
					return ColorTile.Spawn(TileColor.Cyan);
				case SpawnTile.ColorYellow:
					return ColorTile.Spawn(TileColor.Yellow);
				case SpawnTile.ColorMagenta:
					return ColorTile.Spawn(TileColor.Magenta);

				case SpawnTile.Group1:
					return ColorTile.Spawn(stageData.GetGroupColor(1));
				case SpawnTile.Group2:
					return ColorTile.Spawn(stageData.GetGroupColor(2));
				case SpawnTile.Group3:
					return ColorTile.Spawn(stageData.GetGroupColor(3));
				case SpawnTile.Group4:
					return ColorTile.Spawn(stageData.GetGroupColor(4));
				case SpawnTile.Group5:
					return ColorTile.Spawn(stageData.GetGroupColor(5));
				case SpawnTile.Group6:
					return ColorTile.Spawn(stageData.GetGroupColor(6));



                case SpawnTile.Homing:
                    return BombTile.Spawn(BombType.Homing);
                case SpawnTile.Horizontal:
                    return BombTile.Spawn(BombType.Horizontal);
                case SpawnTile.Vertical:
                    return BombTile.Spawn(BombType.Vertical);
                case SpawnTile.Round:
                    return BombTile.Spawn(BombType.Round);
                case SpawnTile.Cube:
                    return BombTile.Spawn(BombType.Cube);
                case SpawnTile.Icecream:
                    return IcecreamTile.Spawn();
                case SpawnTile.PuddingLv1:
                    return PuddingTile.Spawn(1);
                case SpawnTile.PuddingLv2:
                    return PuddingTile.Spawn(2);
                case SpawnTile.PuddingLv3:
                    return PuddingTile.Spawn(3);
                case SpawnTile.GemstoneLv1:
                    return GemstoneTile.Spawn(1);
                case SpawnTile.GemstoneLv2:
                    return GemstoneTile.Spawn(2);
                case SpawnTile.GemstoneLv3:
                    return GemstoneTile.Spawn(3);
				default:
                    throw new ArgumentOutOfRangeException("spawnTile", spawnTile, null);
            }
        }

        /// <summary>
        /// Turns the gravity direction at the cell into a z rotation: (0,-1) gives 180, (0,1) gives
        /// 0, (1,0) gives 90, and every other direction falls through to -90.
        /// </summary>
        protected Quaternion GetGeneratorAngle()
        {
			var gravityDir = gravity.GetGravityDir(Cell);
			if (gravityDir.x == 0 && gravityDir.y == -1)
			{
				return Quaternion.Euler(0f, 0f, 180f);
			}
			else if (gravityDir.x == 0 && gravityDir.y == 1)
			{
				return Quaternion.identity;
			}
			else if (gravityDir.x == 1 && gravityDir.y == 0)
			{
				return Quaternion.Euler(0f, 0f, 90f);
			}
			return Quaternion.Euler(0f, 0f, -90f);
		}
	}
}
