/*
 * Counts destroyed bomb tiles, but only those whose kind is selected by a bit mask carried in the
 * objective info's colour field. OnSetup decodes the mask into four flags and registers the spawn
 * kinds that match them. IsTargetBomb then applies those flags in three places: target listing,
 * the destroy handler and the per-scene count. The straight flag covers both horizontal and
 * vertical bombs. GetSpriteFileName builds an asset name from the same mask without needing an
 * instance.
 */
using System;
using Melvezo;
using System.Collections.Generic;
using MT;
using static MT.AutoPlay;
using static MT.BombTile;

namespace MT
{
    public class BombObjective : Objective
    {
        public BombObjective()
        {
        }

        /// <summary>
        /// Values are single bits so they can be combined; for example 0b0101 means Plane together
        /// with Round.
        /// </summary>
        [System.Flags]
        public enum Attribute
        {
            Plane = 0b00000001,
            Straight = 0b00000010,
            Round = 0b00000100,
            Cube = 0b00001000
        }

        public int ObjectiveCount
        {
            get;
            private set;
        }

        public int CollectedCount
        {
            get;
            private set;
        }

        public Attribute ValidBombs
        {
            get;
            private set;
        }

        [Injection]
        Grid grid;

        [Injection]
        StageData stageData;

        /// <summary>
        /// Cached results of the mask test, read by IsTargetBomb on every check.
        /// </summary>
        bool plane;
        bool straight;
        bool round;
        bool cube;

        protected override bool OnSetup(ObjectiveInfo info)
        {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;

            // The colour field is reinterpreted as the mask; a value of 6 selects Straight and
            // Round.
            ValidBombs = (Attribute)info.ObjectiveColor;

            plane = (ValidBombs & Attribute.Plane) == Attribute.Plane;
            straight = (ValidBombs & Attribute.Straight) == Attribute.Straight;
            round = (ValidBombs & Attribute.Round) == Attribute.Round;
            cube = (ValidBombs & Attribute.Cube) == Attribute.Cube;

            if (plane)
                ObjectiveSpawnTile.Add(SpawnTile.Homing);
            // One straight flag stands for both line directions, so two spawn kinds are
            // registered.
            if (straight)
            {
                ObjectiveSpawnTile.Add(SpawnTile.Horizontal);
                ObjectiveSpawnTile.Add(SpawnTile.Vertical);
            }
            if (round)
                ObjectiveSpawnTile.Add(SpawnTile.Round);
            if (cube)
                ObjectiveSpawnTile.Add(SpawnTile.Cube);

            return base.OnSetup(info);
        }

        //
        // Objective.
        //
        public override List<List<PointI>> GetObjectiveTargets()
        {
            ClearTargetLists();

            int depth = 0;
            AddTargetList(depth);

            foreach (var tile in EntitySystem.Enumerable<BombTile>())
            {
                if (false == tile.IsKindOfIdleState())
                {
                    continue;
                }

                // Bombs of kinds outside the mask are never offered as targets.
                if (false == IsTargetBomb(tile.BombType))
                {
                    continue;
                }

                if (false == grid.IsLocked(tile.Cell))
                {
                    ObjectivePriorityList[depth].Add(tile.Cell);
                }
            }

            return ObjectivePriorityList;
        }

        /// <summary>
        /// Names are joined with underscores in the fixed order plane, straight, round, cube. For
        /// example, mask 0b1010 gives "straight_cube".
        /// </summary>
        public static string GetSpriteFileName(ObjectiveInfo info)
        {
            var words = new List<string>();
            var conditions = (Attribute)info.ObjectiveColor;

            if ((conditions & Attribute.Plane) == Attribute.Plane)
                words.Add("plane");
            if ((conditions & Attribute.Straight) == Attribute.Straight)
                words.Add("straight");
            if ((conditions & Attribute.Round) == Attribute.Round)
                words.Add("round");
            if ((conditions & Attribute.Cube) == Attribute.Cube)
                words.Add("cube");

            return string.Join("_", words.ToArray());
        }

        public override Dictionary<PointI, Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType)
        {
            // Scoring is done by tile type rather than against a spawned sample tile.
            return GetScoreByHit(targetCells, dType, typeof(BombTile));
        }

        //
        // Handler & msg.
        //
        [Handler]
        void Handler(Tile.Destroyed msg)
        {
            if (!(msg.Tile is BombTile bombTile))
            {
                return;
            }

            if (msg.StillAlive)
            {
                return;
            }

            if (IsCompleted)
            {
                return;
            }

            // A bomb of a non-target kind passes the earlier checks but changes nothing, and no
            // changed event is raised for it.
            if (IsTargetBomb(bombTile.BombType))
            {
                CollectedCount++;

                UpdateObjective();

                if (ObjectiveCount == CollectedCount)
                {
                    IsCompleted = true;
                    DispatchCompleted();
                }
                DispatchChanged();
            }
        }

        //
        // Method.
        //
        protected override void UpdateObjective()
        {
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / (float)ObjectiveCount;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None)
        {
            // On the last scene the remaining count is returned directly instead of counting bombs
            // on the grid.
            if (stageData.Scenes.Count - 1 == SceneIndex)
                return RemainCount;

            var tiles = Grid.GetTiles<BombTile>(true, options);
            var result = 0;

            foreach (var t in tiles)
                if (t is BombTile tt && IsTargetBomb(tt.BombType))
                    result++;

            return result;
        }

        public override float GetCurrentSceneProgress()
        {
            // A scene with no objectives counts as finished, which also keeps the division below
            // from using zero. Otherwise progress is one minus remaining over total; for example,
            // 3 remaining out of 12 gives 0.75.
            if (SceneTotalObjectiveCount == 0)
                return 1f;

            return 1f - (float)GetSceneObjectiveCount() / (float)SceneTotalObjectiveCount;
        }

        /// <summary>
        /// Matches a bomb type against the cached flags; any type not listed here yields false.
        /// </summary>
        public bool IsTargetBomb(BombType bombType)
        {
            return (
                (bombType == BombType.Homing && plane) ||
                (bombType == BombType.Horizontal && straight) ||
                (bombType == BombType.Vertical && straight) ||
                (bombType == BombType.Round && round) ||
                (bombType == BombType.Cube && cube)
            );
        }
    }
}
