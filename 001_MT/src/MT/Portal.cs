/*
 * Moves tiles from an In cell to an Out cell. Sleep means the Out cell is unavailable or the stage
 * is paused, Ready waits for a droppable tile at In, and Warp animates the move. Sleep
 * re-evaluates on entry and on messages about Out, so each switch back to Sleep also checks again
 * for a waiting tile. Warp locks Out, drops the tile out of view past In, dispatches Warped with
 * the In cell, then redeploys the tile at Out once the drop animation completes. Generators and
 * other portals whose cell is that In cell react to Warped to refill it.
 */
using Melvezo;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Setup places the four pooled visuals, starts the machine in Sleep and announces the portal.
    /// </summary>
    public class Portal : Melvezo.ResettableEntity<PortalInfo>
    {
        //enums
        public class Setuped : Melvezo.MessageBase
        {
            public Portal Portal;
        }
        public class Warped : Melvezo.MessageBase
        {
            public Melvezo.PointI WarpIn;
        }

        enum State
        {
            Sleep,
            Ready,
            Warp,
        }

        //properties
        public PortalInfo Info { get; private set; }

        //injections
        [PrefabPool("Stage/PortalIn", "2DRoot/Stage")] Transform portalInTr;
        [PrefabPool("Stage/PortalOut", "2DRoot/Stage")] Transform portalOutTr;

		[PrefabPool("FX/Prefab/FX_portal_01", "2DRoot/Stage")] Transform portalInTr2;
		[PrefabPool("FX/Prefab/FX_portal_02", "2DRoot/Stage")] Transform portalOutTr2;

		[Injection]
        private Grid grid;
        [Injection]
        private Gravity gravity;
        [Injection]
        private Stage stage;

        /// <summary>
        /// The tile currently bound for the warp; it is set by Ready handlers and
        /// SwitchReadyOrWarp, and cleared after redeploy and on cleanup.
        /// </summary>
        Tile warpTile;

        private Melvezo.FSM<State> fsm = new Melvezo.FSM<State>();

        /// <summary>
        /// A single message instance is reused for every warp.
        /// </summary>
        private Warped warpedMsg = new Warped();

        protected override bool OnSetup(PortalInfo info)
        {
            Info = info;

            portalInTr.SetActive(true);
            portalOutTr.SetActive(true);

            portalInTr2.SetActive(true);
            portalOutTr2.SetActive(true);


            portalInTr.localPosition = Coordinates.CellToWorld(Info.In);
            portalInTr.localRotation = GetRotation(Info.In);
            portalOutTr.localPosition = Coordinates.CellToWorld(Info.Out);
            portalOutTr.localRotation = GetRotation(Info.Out);


            PointI directin = gravity.GetGravityDir(Info.In);
			PointI directout = gravity.GetGravityDir(Info.Out);

			// x is negated and y kept. For example, direction (1,0) gives (-1,0,0), so the In
			// effect sits 0.85 units at +x from the In cell, and the Out effect sits 0.85 units at
			// -x from the Out cell.
			Vector3 v3DirIn = new Vector3(-directin.x, directin.y); 
			Vector3 v3DirOut = new Vector3(-directout.x, directout.y);

			portalInTr2.localPosition = Coordinates.CellToWorld(Info.In) + v3DirIn * -0.85f;
            portalInTr2.localRotation = GetRotation(Info.In);

			portalOutTr2.localPosition = Coordinates.CellToWorld(Info.Out) + v3DirOut * 0.85f;
			portalOutTr2.localRotation = GetRotation(Info.Out);

			// Sleep's entry step runs SwitchReadyOrWarp at once, so a portal that is already
			// usable leaves Sleep during setup.
			fsm.Setup(this, State.Sleep);

            new Setuped(){Portal = this}.Dispatch();

            return true;
        }

		public override void Update()
		{
			fsm.Update();
		}

		protected override void OnCleanup()
        {
            warpTile = null;
            fsm.Cleanup();
        }

        [Melvezo.FSMAttribute]
        private void Sleep(Melvezo.BeginState e)
        {
            // Each Sleep handler reacts only to events that may make Out available or resume play,
            // and they all share this check.
            SwitchReadyOrWarp();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Stage.Resumed msg)
        {
            SwitchReadyOrWarp();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Tile.BeginDrop msg)
        {
            if (msg.FromCell != Info.Out)
            {
                return;
            }
            SwitchReadyOrWarp();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Grid.Unlocked msg)
        {
            if (msg.Cell != Info.Out)
            {
                return;
            }
            SwitchReadyOrWarp();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Tile.Destroyed msg)
        {
            var containableOverlayTile = msg.Tile as ContainableOverlayTile;
            if (msg.Tile.IsIncluedeCell(Info.Out)
                && !msg.StillAlive)
            {
                if (containableOverlayTile == null
                    || containableOverlayTile.ContainTileRaw == null
                    || msg.DestroyedCompeletely)
                {
                    SwitchReadyOrWarp();
                }
            }
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Tile.Exiled msg)
        {
            if (msg.Cell != Info.Out)
            {
                return;
            }
            SwitchReadyOrWarp();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Sleep(Portal.Warped msg)
        {
            if (msg.WarpIn != Info.Out)
            {
                return;
            }
            SwitchReadyOrWarp();
        }

        /// <summary>
        /// Stays asleep while paused or while Out is filled or locked. It then warps at once if a
        /// ready tile sits at In, and otherwise waits in Ready, including when the tile there is
        /// still mid-drop.
        /// </summary>
        private void SwitchReadyOrWarp()
        {
            if (stage.IsPaused)
            {
                return;
            }
            if (IsPortalOutAvailable() == false)
            {
                return;
            }
            warpTile = GetPortalInTile();
            fsm.SwitchTo(warpTile == null || warpTile.CurrentState == Tile.State.Drop
                ? State.Ready : State.Warp);
        }

		[Melvezo.FSMAttribute, Melvezo.Handler]
		private void Ready(Stage.Paused msg)
		{
			fsm.SwitchTo(State.Sleep);
		}

		[Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.BeginDrop msg)
        {
            // A tile starting to drop into Out makes Out unavailable, so the portal sleeps. The In
            // check below still runs afterwards.
            if (msg.Cell == Info.Out && IsPortalOutAvailable() == false)
            {
                fsm.SwitchTo(State.Sleep);
            }

            if (msg.Cell == Info.In)
            {
                // A used bomb is never carried through, so it is neither tracked nor allowed to
                // deactivate In.
                if (msg.Tile != null && IsBoomTile(msg.Tile))
                {
                    return;
                }
                warpTile = msg.Tile;
                // In stays deactivated, with this portal as owner, until Ready ends, when the
                // EndState step reactivates it.
                grid.DeactivateCell(Info.In, this);
            }
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Deployed msg)
        {
            if (msg.Cell == Info.In)
            {
                // A tile placed directly at In is warped immediately if GetPortalInTile accepts
                // it.
                warpTile = GetPortalInTile();
				if (warpTile != null)
				{
                    fsm.SwitchTo(State.Warp);
				}
			}
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Grid.Unlocked msg)
        {
            if (msg.Cell == Info.In)
            {
                warpTile = GetPortalInTile();
                if (warpTile != null)
                {
                    fsm.SwitchTo(State.Warp);
                }
            }
        }
        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Grid.Locked msg)
		{
            // If something locks Out, the portal goes back to Sleep until Out frees up again.
            if (msg.Cell == Info.Out)
			{
                if (IsPortalOutAvailable() == false)
				{
                    fsm.SwitchTo(State.Sleep);
                }
			}
		}

		[Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Dropped msg)
        {
            // Only the tracked tile finishing its drop into In starts a warp; other drops are
            // ignored.
            if (msg.Tile != warpTile)
			{
                return;
			}
            if (msg.Tile != null && IsBoomTile(msg.Tile))
			{
                return;
			}
            fsm.SwitchTo(State.Warp);
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.DropContinue msg)
        {
            // When the tracked tile keeps dropping, or is destroyed or exiled, the portal returns
            // to Sleep, whose entry re-checks for a new tile.
            if (msg.Tile == warpTile)
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

		[Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Destroyed msg)
        {
            if (msg.Tile == warpTile)
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Tile.Exiled msg)
        {
            if (msg.Tile == warpTile)
            {
                fsm.SwitchTo(State.Sleep);
            }
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Ready(Match.CleaningUp msg)
        {
            // After a match clears cells including In, the tile that settles there is checked
            // again.
            if (msg.Match.Cells.Contains(Info.In) == false)
            {
                return;
            }
            warpTile = GetPortalInTile();
            if (warpTile != null)
            {
                fsm.SwitchTo(State.Warp);
            }
        }


		[Melvezo.FSMAttribute]
        private void Ready(Melvezo.EndState e)
        {
            // This runs on every exit from Ready, whether to Sleep or Warp, and undoes the
            // DeactivateCell from the BeginDrop handler.
            grid.ActivateCell(Info.In, this);
        }

        [Melvezo.FSMAttribute]
        private void Warp(Melvezo.BeginState e)
        {
            // Out is locked with this portal as owner until the tile is redeployed there, and
            // animator completions are routed to this portal so the Completed handler below
            // receives them.
            grid.Lock(Info.Out, this);
            SoundModule.PlaySound("PortalTeleport");
            warpTile.Isolate();
            warpTile.Animator.OverrideReceiver = this;

            // The tile drops one cell further along In's gravity: a tile at (2,4) with gravity
            // (0,-1) heads to (2,3) and fades and shrinks. A tile already dropping keeps its speed
            // and excess trip.
            var v3Tr = Coordinates.CellToWorld(warpTile.Cell + gravity.GetGravityDir(Info.In), 0f);
			var dropAnimation = warpTile.Animator.Find<DropAnimation>();
            if(dropAnimation != null)
            { 
				warpTile.Animator.PlayDrop(v3Tr, dropAnimation.Velocity, dropAnimation.ExcessTrip, DropAnimation.Option.FadeOut | DropAnimation.Option.ZoomOut);
			}
            else
            { 
				warpTile.Animator.PlayDrop(v3Tr, MT.Model.StageOptions.InitialVeloecity, 0f, DropAnimation.Option.FadeOut | DropAnimation.Option.ZoomOut);
			}

			warpedMsg.WarpIn = Info.In;
            warpedMsg.Dispatch();
        }

        [Melvezo.FSMAttribute, Melvezo.Handler]
        private void Warp(TileAnimator.Completed msg)
        {
            // Other animations finishing during Warp are ignored; only the drop out of In
            // completes the warp.
            if (!(msg.Animation is DropAnimation))
            {
                return;
            }
			var v3Pos = portalInTr2.localPosition;
			FXPlayer in1 = FXPlayer.PlayOneShot("FX/Prefab/FX_portal_01_in", v3Pos, 0.5f, "2DRoot");
            if (in1 != null)
			{
                in1.Fx.localRotation = GetRotation(Info.In);
            }

			var v3Pos2 = portalOutTr2.localPosition;
			FXPlayer out1 = FXPlayer.PlayOneShot("FX/Prefab/FX_portal_02_out", v3Pos2, 0.5f, "2DRoot");
			if (out1 != null)
			{
				out1.Fx.localRotation = GetRotation(Info.Out);
			}

			// Unlocking comes before Deploy so the tile can enter Out, and the override is cleared
			// so the tile's own handling resumes.
			grid.Unlock(Info.Out, this);
            warpTile.Animator.OverrideReceiver = null;

            var animation = warpTile.Animator.Find<DropAnimation>();
            // The tile re-enters one cell against gravity at Out, keeping the speed it had on the
            // way out, and fades and grows in.
            warpTile.Deploy(Info.Out, Info.Out - gravity.GetGravityDir(Info.Out), animation.Velocity, animation.ExcessTrip,
                DropAnimation.Option.FadeIn | DropAnimation.Option.ZoomIn);
            warpTile = null;
            // Clearing warpTile first means Sleep's entry check starts from a clean slate and can
            // pick up the next tile at In.
            fsm.SwitchTo(State.Sleep);
        }
        //customs
        public virtual bool IsSleepOrReady()
        {
            // True in every state except Warp.
            return fsm.CurrentState == State.Sleep || fsm.CurrentState == State.Ready;
        }
        public bool IsContainDroppableTile()
		{
            return GetPortalInTile() != null;
		}

        /// <summary>
        /// Returns the tile at In only if In is unlocked and the tile is droppable, deployed, not
        /// being destroyed and not a used bomb; otherwise it returns null.
        /// </summary>
        private Tile GetPortalInTile()
		{
            if (grid.IsLocked(Info.In))
			{
                return null;
			}
			var tile = grid.GetTile(Info.In);
			if (tile == null 
                || !tile.IsDroppable() 
                || !tile.IsDeployed() 
                || tile.CurrentState == Tile.State.Destroying)
			{
                return null;
            }

            if (IsBoomTile(tile))
			{
                return null;
			}
            return tile;
		}

        private bool IsBoomTile(Tile tile)
		{
            var bombTile = tile as BombTile;
			if (bombTile != null && bombTile.IsUsed)
			{
                return true;
			}
            return false;
        }

        /// <summary>
        /// Out must be empty and must have no lock from any owner.
        /// </summary>
        private bool IsPortalOutAvailable()
        {
            if (grid.IsEmpty(Info.Out) == false)
            {
                return false;
            }
            if (grid.IsLocked(Info.Out))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps gravity to z rotation: Right gives 90, Top gives 180, Left gives 270, and every
        /// other direction gives no rotation.
        /// </summary>
        private Quaternion GetRotation(PointI cell)
		{
            var dir = gravity.GetGravityDir(cell);
			if (dir == PointI.Right)
			{
                return Quaternion.Euler(0f, 0f, 90f);
			}
			if (dir == PointI.Top)
			{
                return Quaternion.Euler(0f, 0f, 180f);
			}
            if (dir == PointI.Left)
            {
                return Quaternion.Euler(0f, 0f, 270f);
            }
            return Quaternion.identity;
        }
    }
}
