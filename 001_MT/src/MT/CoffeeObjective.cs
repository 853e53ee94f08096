/*
 * Tracks a goal of clearing coffee tiles, where the remaining count comes from the injected
 * CoffeeChecker rather than from a local counter. Each CoffeeCountUpdate message recomputes the
 * remaining count and progress, marks the objective complete once the checker reports zero, and
 * then announces the change. For autoplay it offers one priority list of idle, active, unlocked
 * coffee-tile cells, and it scores hits by tile type.
 */
using Melvezo;

namespace MT {
    public class CoffeeObjective : Objective {
        [Injection]
        CoffeeChecker coffeeChecker = null;

        protected override bool OnSetup(ObjectiveInfo info) {
            // The objective value is logged only while Scouter is inactive.
            if(Scouter.IsActive() == false) {
                UnityEngine.Debug.Log(info.ObjectiveValue);
            }

            return base.OnSetup(info);
        }

        public override System.Collections.Generic.List<System.Collections.Generic.List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();

            int index = 0;

            AddTargetList(index);

            foreach(var i in EntitySystem.Enumerable<CoffeeTile>()) {
                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                if(i.IsActive() == true && Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }

            return ObjectivePriorityList;
        }

        public override System.Collections.Generic.Dictionary<PointI, AutoPlay.Score> GetScoreCells(System.Collections.Generic.List<PointI> workCells, System.Collections.Generic.List<PointI> targetCells, DestroyType dType) {
            return GetScoreByHit(targetCells, dType, typeof(CoffeeTile));
        }

        [Handler]
        void Handler(CoffeeChecker.CoffeeCountUpdate msg) {
            UpdateObjective();

            // Completion follows the checker's count reaching zero, not a comparison with
            // ObjectiveValue, and the completed message goes out before the changed message.
            if(coffeeChecker.Count == 0) {
                IsCompleted = true;
                DispatchCompleted();
            }
            
            DispatchChanged();
        }

        protected override void UpdateObjective() {
            RemainCount = coffeeChecker.Count;
            // Example: ObjectiveValue 10 with 4 coffee left gives RemainCount 4 and Progress (10 -
            // 4) / 10 = 0.6.
            Progress = (float)(Info.ObjectiveValue - coffeeChecker.Count) / Info.ObjectiveValue;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            return Grid.GetTileCount<CoffeeTile>(true, options);
        }
    }
}
