/*
 * Goal of spreading dye over the stage's cells. ObjectiveCount is the number of stage cells, and
 * CollectedCount mirrors the injected Dye's spread count, re-read on each Dye.Spread message;
 * completion happens when the two match. For autoplay it sorts cells that are not yet dyed into
 * three priority lists. For bombs, it scores target cells that a blast could newly dye once the
 * blast has crossed an already-dyed cell. There is no per-tile collecting effect, so progress
 * follows the dye state directly.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT {
    public class DyeObjective : Objective {
        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        [Injection]
        StageData stageData = null;

        [Injection]
        Dye dye = null;

        protected override bool OnSetup(ObjectiveInfo info) {
            ObjectiveCount = stageData.Cells.Count;
            // Cells already dyed at setup count from the start.
            CollectedCount = dye.Count;

            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();

            int index = 0;

            AddTargetList(index);
            // List 0 holds dye bottles, list 1 holds plain undyed cells, and list 2 holds undyed
            // cells under harder tiles.
            AddTargetList(++index);
            AddTargetList(++index);

            foreach(var cell in stageData.Cells) {
                if(stageData.IsBlocked(cell) || Grid.IsActive(cell) == false) {
                    continue;
                }

                var tile = Grid.GetTile(cell);

                // Bottles are listed before the spread check, so a bottle on a dyed cell is still
                // a target.
                if(tile is DyeBottleTile) {
                    ObjectivePriorityList[0].Add(cell);
                    continue;
                }
                if(dye.IsSpread(cell) == true) {
                    continue;
                }

                var containableOverLayTile = tile as ContainableLevelOverlayTile;
                var levelTile = tile as LevelTile;

                // Because && binds tighter than ||, the overlay null check guards only the cotton,
                // box, pin and ice group. Any LevelTile or CoffeeTile goes to list 2 on its own,
                // and pin or ice tiles at level 1 fall to list 1.
                if(containableOverLayTile != null &&
                     (tile is CottonTile || tile is BoxTile || (tile is PinTile && containableOverLayTile.Level != 1) || (tile is IceTile && containableOverLayTile.Level != 1)) ||
                     levelTile != null ||
                     tile is CoffeeTile) {
                    ObjectivePriorityList[2].Add(cell);
                }
                else {
                    ObjectivePriorityList[1].Add(cell);
                }
            }

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType) {
            var scoreDic = new Dictionary<PointI, AutoPlay.Score>();
            BombTile tile = null;
            PointI bombCell;
            // With a single work cell, the bomb and the scan origin are both that cell.
            if(workCells.Count == 1) {
                tile = Grid.GetTile<BombTile>(workCells[0]);
                bombCell = workCells[0];
            }
            else if(workCells.Count == 2) {
                // With two work cells, the bomb is looked for in the first and then the second,
                // and the scan starts from the other cell. If neither holds a bomb, tile stays
                // null and an empty result is returned below.
                tile = Grid.GetTile<BombTile>(workCells[0]);
                bombCell = workCells[1];
                if(tile == null) {
                    tile = Grid.GetTile<BombTile>(workCells[1]);
                    bombCell = workCells[0];
                }
            }
            else {
                // 폭탄필이 아닌 경우 폭탄이 터지면 유리한 타일로 추가
                foreach(var cell in workCells) {
                    // With three or more work cells, if any of them is dyed, every undyed target
                    // scores Objective; otherwise nothing scores.
                    if(dye.IsSpread(cell)) {
                        foreach(var tCell in targetCells) {
                            if(dye.IsSpread(tCell) == false) {
                                scoreDic.Add(tCell, AutoPlay.Score.Objective);
                            }
                        }
                        return scoreDic;
                    }
                }
                return scoreDic;
            }

            if(tile != null) {
                // If any work cell is already dyed, all active undyed targets score, and the
                // directional scan is skipped.
                foreach(var cell in workCells) {
                    if(dye.IsSpread(cell)) {
                        foreach(var tCell in targetCells) {
                            if(Grid.IsActive(tCell) && dye.IsSpread(tCell) == false && scoreDic.ContainsKey(tCell) == false) {
                                scoreDic.Add(tCell, AutoPlay.Score.Objective);
                            }
                        }
                        return scoreDic;
                    }
                }

                // Each direction scores only cells beyond the first dyed cell met from the origin.
                // Example: from x=3, if x=4 is undyed, x=5 is dyed and x=6 is undyed and
                // unblocked, then x=4 is skipped and x=6 scores. A scan stops at the first
                // inactive cell or at coordinate 30.
                if(tile.BombType == BombType.Horizontal) {
                    var tileCell = bombCell;
                    var findFlag = false;
                    while(tileCell.x < 30) {
                        tileCell.x++;
                        if(Grid.IsActive(tileCell) == false) {
                            break;
                        }
                        if(findFlag && stageData.IsBlocked(tileCell) == false && dye.IsSpread(tileCell) == false && scoreDic.ContainsKey(tileCell) == false) {
                            scoreDic.Add(tileCell, AutoPlay.Score.Objective);
                        }
                        if(findFlag == false) {
                            if(dye.IsSpread(tileCell)) {
                                findFlag = true;
                            }
                        }
                    }
                    // The origin is reset before scanning the opposite way, and a dyed cell found
                    // rightward does not carry over.
                    tileCell = bombCell;
                    findFlag = false;
                    while(0 <= tileCell.x) {
                        tileCell.x--;
                        if(Grid.IsActive(tileCell) == false) {
                            break;
                        }
                        if(findFlag && stageData.IsBlocked(tileCell) == false && dye.IsSpread(tileCell) == false && scoreDic.ContainsKey(tileCell) == false) {
                            scoreDic.Add(tileCell, AutoPlay.Score.Objective);
                        }
                        if(findFlag == false) {
                            if(dye.IsSpread(tileCell)) {
                                findFlag = true;
                            }
                        }
                    }
                }
                // The vertical case repeats the same two scans along y.
                if(tile.BombType == BombType.Vertical) {
                    var tileCell = bombCell;
                    var findFlag = false;
                    while(tileCell.y < 30) {
                        tileCell.y++;
                        if(Grid.IsActive(tileCell) == false) {
                            break;
                        }
                        if(findFlag && stageData.IsBlocked(tileCell) == false && dye.IsSpread(tileCell) == false && scoreDic.ContainsKey(tileCell) == false) {
                            scoreDic.Add(tileCell, AutoPlay.Score.Objective);
                        }
                        if(findFlag == false) {
                            if(dye.IsSpread(tileCell)) {
                                findFlag = true;
                            }
                        }
                    }
                    tileCell = bombCell;
                    findFlag = false;
                    while(0 <= tileCell.y) {
                        tileCell.y--;
                        if(Grid.IsActive(tileCell) == false) {
                            break;
                        }
                        if(findFlag && stageData.IsBlocked(tileCell) == false && dye.IsSpread(tileCell) == false && scoreDic.ContainsKey(tileCell) == false) {
                            scoreDic.Add(tileCell, AutoPlay.Score.Objective);
                        }
                        if(findFlag == false) {
                            if(dye.IsSpread(tileCell)) {
                                findFlag = true;
                            }
                        }
                    }
                }
            }

            return scoreDic;
        }

        public bool IsSpread(PointI cell) {
            return dye.IsSpread(cell);
        }

        [Handler]
        void Handler(Dye.Spread msg) {
            // Spread messages after completion are ignored, so the completed state stays fixed.
            if(IsCompleted == true) {
                return;
            }

            // The total is re-read rather than incremented, so one message that dyes several cells
            // is fully counted.
            CollectedCount = dye.Count;

            UpdateObjective();

            if(ObjectiveCount == CollectedCount) {
                IsCompleted = true;
                DispatchCompleted();
            }

            DispatchChanged();
        }

        protected override void UpdateObjective() {
            RemainCount = ObjectiveCount - CollectedCount;
            // Example: 40 cells with 30 dyed gives RemainCount 10 and Progress 0.75.
            Progress = CollectedCount / (float)ObjectiveCount;
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            int count = 0;
            // Counts the grid's cells that are not yet dyed.
            var cells = Grid.GetCells(options);
            foreach(PointI cell in cells) {
                if(dye.IsSpread(cell) == false)
                    count++;
            }
            return count;
        }
    }
}
