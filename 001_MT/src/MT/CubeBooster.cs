/*
 * Counts turns until a cube bomb is ready, then, when the flow reaches its cube step, turns a
 * random cell into a Cube bomb. The TurnStart handler and the flow request share IsCubeReady and
 * spawnCountdown. Each turn start lowers the countdown only while no cube is waiting, and a
 * successful spawn clears the flag so counting resumes. The spawn plays a partner character effect
 * and blocks stage input for the whole sequence. It also locks the chosen cell while the old tile
 * is exiled and the cube is deployed.
 */
using Melvezo;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace MT
{
    public class CubeBooster : ResettableEntity<bool>
    {
        [SceneObject("UIRoot/DialogCanvas")]
        UnityEngine.Canvas dialogCanvas;

        [Injection] StageData stageData;
        [Injection] Grid grid;

        const string ADD_BOOSTER_SOUND = "Boost2"; 

        public bool IsCubeReady { get; private set; }

        /// <summary>
        /// Turns left before a cube is ready; it is refilled from CubeBoosterSpawnInterval on setup
        /// and whenever it runs out.
        /// </summary>
        int spawnCountdown;

        /// <summary>
        /// Scratch lists kept as fields so each spawn reuses them; they are cleared at the start of
        /// every spawn.
        /// </summary>
        private List<PointI> targetCellsTemp = new List<PointI>();

        private List<PointI> emptyCellsTemp = new List<PointI>();

        protected override bool OnSetup(bool initialReady)
        {
            IsCubeReady = initialReady;

            spawnCountdown = Model.BoosterOptions.CubeBoosterSpawnInterval;

            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(TurnCounter.TurnStart msg)
        {
            if (IsCubeReady)
                return;

            spawnCountdown--;

            // Example: with an interval of 3, the turn starts leave 2, then 1, then 0, so the cube
            // is ready on the third turn and the countdown is reset to 3.
            if (spawnCountdown < 1)
            {
                IsCubeReady = true;
                spawnCountdown = Model.BoosterOptions.CubeBoosterSpawnInterval;

                if (!Scouter.IsActive())
                    Debug.Log("큐브 생성 준비됨");
            }
            else
            {
                if (!Scouter.IsActive())
                    Debug.Log(spawnCountdown+"턴 후 큐브 생성");
            }
        }

        [RequestHandler(FlowControl.Step.CubeBooster)]
        System.Collections.IEnumerator Handler(FlowControl.FlowControlRequest req)
        {
            if (!IsCubeReady)
            {
                yield return Exit.Reply(req);
            }

            yield return SpawnCubeChore();

            yield return Exit.Reply(req);
        }

        System.Collections.IEnumerator SpawnCubeChore()
        {
            targetCellsTemp.Clear();
            emptyCellsTemp.Clear();

            foreach (PointI activeCell in grid.ActiveCells)
            {
                if (grid.IsLocked(activeCell))
                    continue;

                Tile tile = grid.GetTile(activeCell);

                if (tile == null)
                    emptyCellsTemp.Add(activeCell);
                else if (tile is ColorTile && tile.IsActive())
                    targetCellsTemp.Add(activeCell);
            }

            // Active colour tiles are preferred, and empty cells are used only when no colour tile
            // qualifies. If both lists are empty nothing happens and IsCubeReady stays true, so
            // the next cube step tries again.
            var cells = targetCellsTemp.Count > 0 ? targetCellsTemp : emptyCellsTemp;
            if (cells.Count > 0)
            {
                // Input stays off until the end of the sequence, after the character effect is
                // hidden.
                StageInputModule.IsEnabled = false;

                new UICharacterEffect.Show()
                {
                    ShowLeftForce = true,
                    ShowRight = false,
                    LeftCharacterId = this.stageData.PlayInfo.Partner.ToString().ToLower(),
                    LeftAnimation = CharacterAnimation.AnimType.Change5,
                    LeftAnimationLoop = CharacterAnimation.AnimType.Standing,
                    SortingOrder = this.dialogCanvas.sortingOrder + 1,
                }.Dispatch();

                yield return WaitFor.GameSeconds(2);

                // Random.Range with int bounds excludes the upper bound, so the index always falls
                // within cells.
                var cell = cells[UnityEngine.Random.Range(0, cells.Count)];

                var tile = grid.GetTile(cell);
                // The cell stays locked while its old tile is exiled and the cube is deployed, and
                // it is unlocked right after.
                grid.Lock(cell, this);
                if (tile != null) tile.Exile(this, Tile.DestroyAnimation.None);

                var cube = BombTile.Spawn(BombType.Cube);
                cube.Deploy(cell);
                    
                FXPlayer.PlayOneShot("FX/Prefab/Fx_item_creat_01", Coordinates.CellToWorld(cell, 0f), 0.5f, "2DRoot");
                SoundModule.PlaySound(ADD_BOOSTER_SOUND);

                grid.Unlock(cell, this);

                targetCellsTemp.Clear();
                emptyCellsTemp.Clear();

                // Clearing the flag lets the TurnStart handler count down again from the refilled
                // countdown.
                IsCubeReady = false;

                new UICharacterEffect.Hide().Dispatch();
                
                yield return WaitFor.GameSeconds(1);

                StageInputModule.IsEnabled = true;
            }

            yield break;
        }
    }
}
