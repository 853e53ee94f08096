/*
 * Bomb that strikes a single cell. On execution it locks its cell and waits for that cell, then
 * flashes the tiles around it and destroys the cell's tile with a crack animation. It then plays
 * the hit effect, sound and haptic, and reports the burst.
 */
using Melvezo;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace MT
{
    public class EraserBomb : Bomb, IResettableEntity<PointI>
    {
        public void Setup(PointI cell)
        {
            BeginSetup();

            Cell = cell;

            SetBoomSound("EraserHit");

            Fsm.Setup(this, State.Execute);

            EndSetup();
        }

        protected override void OnBeforeExecute()
        {
            Lock(Cell);
        }

        protected override IEnumerator OnExecuting()
        {
			// The lock taken in OnBeforeExecute is already held while this waits on the same cell.
			yield return Wait(Cell);

            new FlashTileLight().Setup(new FlashTileLight.Option()
            {
                Position = Cell.ToVector2(),
                Color = new Color(1f, 1f, 1f, 1f),
                Range = new RangeI(2, 4),
                LifeTime = 0.5f,
                Delay = 0,
                Intensity = 0.9f,
            });

            DestroyTile(Cell, Tile.DestroyAnimation.Crack, true, false);

            FXPlayer.PlayOneShot("FX/Prefab/Fx_hammer_hit", Coordinates.CellToWorld(Cell, 0f), 1f, 0, 1.2f, "2DRoot");

            NotifyBursted();

            PlayBoomSound();
            TriggerBoomHaptic();

            yield return WaitFor.Update();
        }

        protected override void Despawn()
        {
            Bomb<EraserBomb>.Despawn(this);
        }
    }
}
