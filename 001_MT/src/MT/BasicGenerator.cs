/*
 * Generator tied to one cell: Setup records the cell, starts its state machine at Ready, then
 * dispatches Setuped; spawning deploys the spawn tile's color.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BasicGenerator : Generator, IResettableEntity<PointI>
    {
        public void Setup(PointI cell)
        {
            this.BeginSetup();
            this.Cell = cell;
            this.Fsm.Setup(this, Generator.State.Ready);
            this.EndSetup();

            new Setuped() { Generator = this }.Dispatch();
        }

        protected override void OnSpawn()
        {
            Deploy(SpawnTile.Color);
        }
    }
}
