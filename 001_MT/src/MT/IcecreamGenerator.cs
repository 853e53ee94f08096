/*
 * Generator that drops an icecream tile when its own cooldown has passed and the icecream
 * objective allows another one, and a random color tile otherwise. After an icecream spawn, the
 * next one waits IcecreamLocalSpawnCoolTime seconds.
 */
using UnityEngine;

namespace MT
{
    public class IcecreamGenerator : Generator, Melvezo.IResettableEntity<Melvezo.PointI>
    {
        [Melvezo.Injection]
        private IcecreamObjective icecreamObjective;

        private float nextSpawnableTime;

        public void Setup(Melvezo.PointI cell)
        {
            BeginSetup();
            Cell = cell;
            // Starting the cooldown at setup time means the strict greater-than test in OnSpawn
            // passes on any later frame.
            nextSpawnableTime = Time.time;
            Fsm.Setup(this, State.Ready);
            EndSetup();
            new Setuped() { Generator = this }.Dispatch();
        }

		protected override void OnSpawn()
		{
			if (Time.time > nextSpawnableTime && icecreamObjective.IsSpawnableIcecream())
			{
				Deploy(SpawnTile.Icecream);
                nextSpawnableTime = Time.time + Model.GeneratorOptions.IcecreamLocalSpawnCoolTime;
			}
            else
            {
                Deploy(SpawnTile.Color);
            }
		}


        public override bool IsSpawn(SpawnTile spawnTile)
        {
            return spawnTile == SpawnTile.Icecream;
        }
    }
}
