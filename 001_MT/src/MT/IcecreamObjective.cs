/*
 * Goal of delivering ice cream tiles off the board. An exiled IcecreamTile is collected through
 * CollectableObjective and pushes back the next allowed spawn time, and spawns from an
 * IcecreamGenerator apply their own cooldown. IsSpawnableIcecream allows spawning only after the
 * cooldown, while more ice cream is still needed and the on-board count is below the stage
 * maximum. For autoplay, list 0 holds overlay tiles whose content matches an ice cream, and lists
 * 1 and 2 hold tiles along each idle ice cream's gravity path, with list 2 used after a portal.
 */
using Melvezo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT {
    public class IcecreamObjective : CollectableObjective {
        [Injection]
        Gravity gravity = null;

        [Injection]
        StageData stageData = null;

        [Injection]
        Grid grid = null;

        /// <summary>
        /// Shared scratch set that is cleared for each ice cream's path walk.
        /// </summary>
        HashSet<PointI> pathTiles = new HashSet<PointI>();

        /// <summary>
        /// Time.time before which spawning is refused; ApplySpawnCoolTime only ever moves it later.
        /// </summary>
        float nextSpawnableTime = 0;

        protected override bool OnSetup(ObjectiveInfo info) {
            // The cooldown starts out expired, so a spawn is allowed right after setup.
            nextSpawnableTime = Time.time;

            AddCollectSound("FlowerPotCount");
            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();
            int index = 0;
            AddTargetList(index);

            // Template for IsSameKindOfTarget, despawned right after the first pass.
            var icecreamTile = IcecreamTile.Spawn();
            foreach(var i in EntitySystem.Enumerable<Tile>()) {
                if((i is ContainableOverlayTile) == false) {
                    continue;
                }

                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                if(i.IsSameKindOfTarget(icecreamTile) == true && i.IsActive() == true && Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }
            IcecreamTile.Despawn(icecreamTile);

            // Four more lists are added (indexes 1 to 4), but only 1 and 2 are filled below.
            AddTargetList(++index);
            AddTargetList(++index);
            AddTargetList(++index);
            AddTargetList(++index);

            bool isExistPortal = EntitySystem.IsExist<Portal>();

            foreach(var i in EntitySystem.Enumerable<Tile>()) {
                if((i is IcecreamTile) == false) {
                    continue;
                }

                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                pathTiles.Clear();
                var visitedCells = new HashSet<PointI>();
                PointI tCell = i.Cell;
                bool isPassPortal = false;
                // The walk follows gravity one cell at a time for as long as the current cell is a
                // stage cell.
                while(stageData.Cells.Contains(tCell) == true) {
                    var nCell = tCell + gravity.GetGravityDir(tCell);

                    // A cell seen twice ends the walk, which keeps gravity loops and portal cycles
                    // from running forever.
                    if(pathTiles.Contains(nCell) == true || visitedCells.Add(nCell) == false) {
                        break;
                    }

                    // When the next cell is blocked, a portal whose In is the current cell sends
                    // the walk to its Out.
                    if(stageData.IsBlocked(nCell) == true) {
                        if(isExistPortal) {
                            foreach(var p in EntitySystem.Enumerable<Portal>()) {
                                if(p.Info.In == tCell) {
                                    nCell = p.Info.Out;
                                    isPassPortal = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The walk ends at a cell that is inactive or empty.
                    if(grid.ActiveCells.Contains(nCell) == false || grid.IsEmpty(nCell) == true) {
                        break;
                    }

                    // A cell is listed only if it is unblocked, active and unlocked, holds a tile
                    // other than an ice cream, and is new on this path.
                    if(stageData.IsBlocked(nCell) == false && this.Grid.IsActive(nCell) == true && this.Grid.IsLocked(nCell) == false && (this.Grid.GetTile(nCell) is IcecreamTile) == false && this.Grid.GetTile(nCell) != null && pathTiles.Add(nCell) == true) {
                        int index2 = 1;
                        bool isDroppable = this.Grid.GetTile(nCell).IsDroppable();
                        // Cells reached after a portal go to list 2 instead of list 1.
                        if(isPassPortal)
                            index2++;
                        ObjectivePriorityList[index2].Add(nCell);

                        // A non-droppable tile stops the fall, so cells beyond it are not listed.
                        if(isDroppable == false) {
                            break;
                        }
                    }

                    tCell = nCell;
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType) {
            return CalculateScoreWithObjectiveTargets(targetCells);
        }
        
        [Handler]
        void Handler(Tile.Exiled msg) {
            if(msg.Tile is IcecreamTile) {
                // The exiled tile itself serves as the order entity.
                Collect(msg.ExiledCell, msg.Tile);
                ApplySpawnCoolTime(MT.Model.GeneratorOptions.IcecreamGlobalVentCoolTime);
            }
        }

        [Handler]
        void Handler(Generator.Spawned msg) {
            if(msg.Generator is IcecreamGenerator && msg.Tile is IcecreamTile) {
                ApplySpawnCoolTime(MT.Model.GeneratorOptions.IcecreamGlobalSpawnCoolTime);
            }
        }

        /// <summary>
        /// 스폰하고 싶은데 스폰해도 되는지
        /// </summary>
        public bool IsSpawnableIcecream() {
            // Spawning waits until the cooldown has run out.
            if(Time.time < nextSpawnableTime)
                return false;

            // 생성된 아이스크림의 수
            var cur = CalcSpawnedIcecreamCount();
            // 남은 아이스크림의 수
            var remain = Mathf.Max(ObjectiveCount - (cur + CollectedAndWaitingCount), 0);
            // 스테이지에서 규정한 최대 생성량
            var max = stageData.IcecreamSpawnMax;


            // 남은 아이스크림이 없으면 생성 막음
            if(remain == 0)
                return false;

            // 현재 아이스크림 생성량이 최대 생성량 보다 많으면 생성 막음
            if(cur >= max) {
                // Example: ObjectiveCount 10, 3 on board and 5 collected or pending gives remain
                // 2; with a stage maximum of 3, cur 3 >= 3 refuses.
                return false;
            }

            return true;
        }

        protected override void UpdateObjective() {
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / ObjectiveCount;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            // On the last scene the objective's remaining count is used instead of counting grid
            // tiles.
            if(stageData.Scenes.Count - 1 == SceneIndex)
                return RemainCount;
            return Grid.GetTileCount<IcecreamTile>(true, options);
        }

        public override float GetCurrentSceneProgress() {
            if(SceneTotalObjectiveCount == 0)
                return 1f;
            // Example: 6 at scene start with 2 left gives 1 - 2/6 ≈ 0.67.
            return 1 - ((float)GetSceneObjectiveCount() / SceneTotalObjectiveCount);
        }

        int CalcSpawnedIcecreamCount() {
            int count = 0;
            // Only active ice cream tiles count as spawned.
            count += EntitySystem.Enumerable<IcecreamTile>().Count(tile => {
                return tile.IsActive();
            });

            return count;
        }

        /// <summary>
        /// 쿨타임 적용시도(현재 쿨타임 보다 크면 해당 값을 쿨타임으로적용)
        /// </summary>
        void ApplySpawnCoolTime(float coolTime) {
            // Example: at time 10 with nextSpawnableTime 12, a cooldown of 1 gives 11, which is
            // earlier, so 12 is kept.
            var tNext = Time.time + coolTime;
            if(nextSpawnableTime < tNext)
                nextSpawnableTime = tNext;
        }
    }
}
