/*
 * Scissors item bomb. It starts in Execute as soon as it is set up. Executing flashes a light and
 * plays an effect at its cell, then reports the burst. After that it sends a straight bomb across
 * its row, half a second later another down its column, and then waits one more second before
 * finishing.
 */
using Melvezo;
using UnityEngine;
using System.Collections;
using MT.Model;

namespace MT
{
    public class ScissorsBomb : Bomb, IResettableEntity<PointI>
    {
        public void Setup(PointI cell)
        {
            BeginSetup();

            Cell = cell;
            SetBoomSound("ScissorsHit");

            // Starting the state machine in Execute runs the bomb without any trigger.
            Fsm.Setup(this, Bomb.State.Execute);

            EndSetup();
        }

        protected override void OnBeforeExecute()
        {
        }

        protected override IEnumerator OnExecuting()
        {
			new FlashTileLight().Setup(new FlashTileLight.Option()
			{
				Position = Cell.ToVector2() ,
				Color = new Color(1f, 1f, 1f, 1f),
				Range = new RangeI(2, 4),
				LifeTime = 0.5f,
				Delay = 0f,
				Intensity = 0.9f,
			});

			FXPlayer.PlayOneShot("FX/Prefab/Fx_scissors_active", Coordinates.CellToWorld(Cell, 0f), 1f, 0f, 1.5f, "2DRoot");
			// The burst is reported before the sweeps start, so ItemModule records the use at this
			// point.
			NotifyBursted();

            PlayBoomSound();
            TriggerBoomHaptic();

            yield return WaitFor.GameSeconds(0.5f);

            // Starts one column left of the active area and moves right, so the sweep covers the
            // whole row; its effect is centred on the row.
            ScissorsStraightBomb straightBombHor = Bomb<ScissorsStraightBomb>.Spawn<PointI, PointI, int>(this, new PointI(Grid.ActiveArea.Left - 1, Cell.y), PointI.Right, DeployOrderAtStart);
            straightBombHor.FxName = "FX/Prefab/Fx_scissors_01";
            straightBombHor.FxOrigin = new PointI(Grid.ActiveArea.Center.x, Cell.y);

            yield return WaitFor.GameSeconds(0.5f);

            // Starts one row above the active area and moves toward the bottom, covering the whole
            // column.
            ScissorsStraightBomb straightBombVer = Bomb<ScissorsStraightBomb>.Spawn<PointI, PointI, int>(this, new PointI(Cell.x, Grid.ActiveArea.Top - 1), PointI.Bottom, DeployOrderAtStart);
            straightBombVer.FxName = "FX/Prefab/Fx_scissors_02";
            straightBombVer.FxOrigin = new PointI(Cell.x, Grid.ActiveArea.Center.y);
            
            yield return WaitFor.GameSeconds(1f);
        }

        protected override void Despawn()
        {
            Bomb<ScissorsBomb>.Despawn(this);
        }
    }
}
