/*
 * Goal of collecting tiles of one color. OnSetup takes that color either directly from the info
 * (Color type) or through the stage's group color (Group type), and fails for any other type.
 * Destroyed ColorTiles of that color go through CollectableObjective.Collect, so counts move as
 * the collecting effects finish. For autoplay, a temporary ColorTile of the target color is
 * spawned as a matching template, both for building two priority lists (plain color tiles first,
 * then overlay tiles) and for hit scoring, and is despawned afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;

namespace MT {
    public class ColorObjective : CollectableObjective {
        [Injection]
        StageData stageData = null;

        public TileColor ObjectiveColor { get; private set; }

        protected override bool OnSetup(ObjectiveInfo info) {
            if (info.ObjectiveType == Common.ObjectiveType.Color) {
                ObjectiveColor = info.ObjectiveColor.IntToEnum32<TileColor>();
            }
            else if (info.ObjectiveType == Common.ObjectiveType.Group) {
                ObjectiveColor = stageData.GetGroupColor(info.ObjectiveColor);
            }
            else {
                // Setup stops here without calling base.OnSetup, so ObjectiveCount is never set.
                return false;
            }

            AddCollectSound("FlowerPotCount");

            return base.OnSetup(info);
        }

        public override List<List<PointI>> GetObjectiveTargets() {
            ClearTargetLists();

            int index = 0;

            AddTargetList(index);

            // When no ColorTile exists, only one empty list is returned and no template is
            // spawned.
            if(EntitySystem.IsExist<ColorTile>() == false) {
                return ObjectivePriorityList;
            }

            // Template used for IsSameKindOfTarget; every path after this reaches the Despawn
            // below.
            var tile = ColorTile.Spawn(ObjectiveColor);

            foreach(var i in EntitySystem.Enumerable<ColorTile>()) {
                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                if(tile.IsSameKindOfTarget(i) == false) {
                    continue;
                }

                if(i.IsActive() == true && Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }

            // The second list holds ContainableOverlayTiles whose content matches the template, at
            // lower priority than bare color tiles.
            index++;
            AddTargetList(index);

            foreach(var i in EntitySystem.Enumerable<ContainableOverlayTile>()) {
                if(i.IsKindOfIdleState() == false) {
                    continue;
                }

                if(tile.IsSameKindOfTarget(i) == false) {
                    continue;
                }

                if(i.IsActive() == true && Grid.IsLocked(i.Cell) == false) {
                    ObjectivePriorityList[index].Add(i.Cell);
                }
            }

            ColorTile.Despawn(tile);

            return ObjectivePriorityList;
        }

        public override Dictionary<PointI, AutoPlay.Score> GetScoreCells(List<PointI> workCells, List<PointI> targetCells, DestroyType dType) {
            Tile tile = ColorTile.Spawn(ObjectiveColor);
            var dic = GetScoreByHit(targetCells, dType, tile);
            ColorTile.Despawn((ColorTile)tile);
            return dic;
        }

        public override bool IsCollectingTile(Tile tile) {
            var _tile = tile as ColorTile;
            // Tiles that are not ColorTiles, or are of another color, are never collecting tiles.
            if(_tile == null || _tile.TileColor != ObjectiveColor) {
                return false;
            }
            // This mirrors Collect's acceptance test: there is room below ObjectiveCount counting
            // pending effects, or the tile's order entity already backs a pending effect.
            if(CollectedCount + GetWaitingEffectsCount() < ObjectiveCount || CheckOrderEntities(tile.OrderEntity) == true) {
                return true;
            }
            return false;
        }

        public override float GetCurrentSceneProgress() {
            // A scene that started with no objective tiles counts as fully done.
            if(SceneTotalObjectiveCount == 0)
                return 1f;
            // Example: 8 tiles at scene start with 2 left gives 1 - 2/8 = 0.75.
            return 1 - ((float)GetSceneObjectiveCount() / SceneTotalObjectiveCount);
        }

        [Handler]
        void Handler(Tile.Destroyed msg) {
            var tile = msg.Tile as ColorTile;
            if(tile == null) {
                return;
            }

            if(tile.TileColor != ObjectiveColor) {
                return;
            }

            // Collect's result is ignored, so a refused destroy is dropped without notice.
            Collect(msg.DestroyCell, msg.OrderEntity);
        }

        protected override void UpdateObjective() {
            // Only settled counts are used here; pending effects are not included.
            RemainCount = ObjectiveCount - CollectedCount;
            Progress = (float)CollectedCount / ObjectiveCount;
        }

        protected override void SetupObjectiveItem() {
            base.SetupObjectiveItem();

            // Cyan reuses the blue effect; any other color keeps whatever the base setup assigned.
            switch(ObjectiveColor) {
                // i know these are ugly but just run it.
                case TileColor.Blue:
                case TileColor.Cyan:
                TargetItem.CollectingEffectName = "FX/Prefab/FX_block_blue_get";
                break;
                case TileColor.Red:
                TargetItem.CollectingEffectName = "FX/Prefab/FX_block_red_get";
                break;
                case TileColor.Yellow:
                TargetItem.CollectingEffectName = "FX/Prefab/FX_block_yellow_get";
                break;
                case TileColor.Green:
                TargetItem.CollectingEffectName = "FX/Prefab/FX_block_green_get";
                break;
                case TileColor.Magenta:
                TargetItem.CollectingEffectName = "FX/Prefab/FX_block_pink_get";
                break;
                default:
                break;
            }
        }

        protected override int GetSceneObjectiveCount(FindOptions options = FindOptions.None) {
            // On the last scene the objective's remaining count is used instead of counting tiles
            // on the grid.
            if(stageData.Scenes.Count - 1 == SceneIndex)
                return RemainCount;
            var tiles = Grid.GetTiles<ColorTile>(true, options);
            var count = 0;
            // Only grid ColorTiles matching ObjectiveColor are counted.
            foreach(Tile t in tiles) {
                var tile = t as ColorTile;
                if(tile != null && tile.TileColor == ObjectiveColor) {
                    count++;
                }
            }
            return count;
        }
    }
}
