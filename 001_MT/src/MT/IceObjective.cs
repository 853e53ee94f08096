/*
 * Goal of breaking ice tiles, counted directly on each Tile.Destroyed with no collecting effect or
 * pending count, and completed when ObjectiveCount is reached. For autoplay its single list takes
 * idle, unlocked ice tiles, without the IsActive test the other objectives apply.
 */
using Melvezo;
using System.Collections.Generic;

namespace MT {
    public class IceObjective : Objective {
        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        protected override bool OnSetup(ObjectiveInfo info) {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;

            // The Icecream spawn kind is registered as this objective's spawn tile.
            ObjectiveSpawnTile.Add(SpawnTile.Icecream);

            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();

            int index = 0;

            AddTargetList(index);

            foreach(var i in EntitySystem.Enumerable<IceTile>()) {
                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                // Unlike the other target lists, no IsActive check is made here.
                if(Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType) {
            return GetScoreByHit(targetCells, dType, typeof(IceTile));
        }

        [Handler]
        void Handler(Tile.Destroyed msg) {
            // Ice that survives the hit does not count.
            if(!(msg.Tile is IceTile) || msg.StillAlive == true) {
                return;
            }

            // Counting stops after completion, so CollectedCount never goes past ObjectiveCount.
            if(IsCompleted == true) {
                return;
            }

            CollectedCount++;

            UpdateObjective();

            if(ObjectiveCount == CollectedCount) {
                IsCompleted = true;
                DispatchCompleted();
            }

            DispatchChanged();
        }

        protected override void UpdateObjective() {
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / ObjectiveCount;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            return Grid.GetTileCount<IceTile>(true, options);
        }
    }
}
