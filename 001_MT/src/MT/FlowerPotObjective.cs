/*
 * Goal of collecting flower pots. Each fully destroyed pot goes through
 * CollectableObjective.Collect, so counting waits for its collecting effect. For autoplay it
 * offers one list of idle, active, unlocked pot cells, and it scores hits against a temporary
 * level-1 pot template that is despawned afterwards.
 */
using Melvezo;
using System.Collections.Generic;

namespace MT {
    public class FlowerPotObjective : CollectableObjective {
        protected override bool OnSetup(ObjectiveInfo info) {
            AddCollectSound("FlowerPotCount");
            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();

            int index = 0;

            AddTargetList(index);

            foreach(var i in EntitySystem.Enumerable<FlowerPotTile>()) {
                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                if(i.IsActive() == true && Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType) {
            // The template exists only during scoring and is despawned before returning.
            Tile tile = FlowerPotTile.Spawn(1);
            var dic = GetScoreByHit(targetCells, dType, tile);
            FlowerPotTile.Despawn((FlowerPotTile)tile);
            return dic;
        }

        public override bool IsCollectingTile(Tile tile) {
            if(!(tile is FlowerPotTile)) {
                return false;
            }

            // Same acceptance rule as Collect: there is room counting pending effects, or the
            // tile's order entity already backs a pending effect.
            if(CollectedCount + GetWaitingEffectsCount() < ObjectiveCount || CheckOrderEntities(tile.OrderEntity) == true) {
                return true;
            }

            return false;
        }

        [Handler]
        void Handler(Tile.Destroyed msg) {
            // Pots still alive after the hit are not collected; only a destroy that leaves none
            // behind counts.
            if(!(msg.Tile is FlowerPotTile) || msg.StillAlive == true) {
                return;
            }

            Collect(msg.DestroyCell, msg.OrderEntity);
        }

        protected override void UpdateObjective() {
            // Pending effects are excluded, so RemainCount drops only as effects finish.
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / ObjectiveCount;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            return Grid.GetTileCount<FlowerPotTile>(true, options);
        }
    }
}
