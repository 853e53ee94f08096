/*
 * Builds the board as soon as the module is registered, in this order: dye, objectives, then one
 * tile per cell with its overlays stacked on, then generators on spawn cells, portals and vents.
 * Last, it dispatches TileDeployed and DeployFinished. The colors of fixed Color and Group cells
 * are recorded first. Cells needing a random color are then filled in ascending y, then x. Each
 * one redraws its color, up to the retry limit, while the color would complete a line of three or
 * a 2x2 block with colors already known. The color map is per-build state, cleared at the start of
 * Build and on unregistering.
 */
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 스테이지 빌더: 스테이지 파일대로 판을 짠다 (목표, 생성기, 포털, 배기구, 타일, 덮개 타일).<br/>
    /// 처음 놓이는 색 타일은 매치가 생기지 않도록 색을 고른다 (<see cref="StageOptions.StageBuilderRetryLimit"/>번까지 다시 뽑음).
    /// </summary>
    public class StageBuilder : Module
    {
        [Injection] StageData stageData;

        /// <summary>
        /// Map of cell to color read by MakesMatch. It holds the fixed colors from the start, plus
        /// every color tile placed so far in this build.
        /// </summary>
        Dictionary<PointI, TileColor> colors = new Dictionary<PointI, TileColor>();

        public override void OnRegistered()
        {
            // Building runs during registration, so stageData must already be injected when
            // OnRegistered is called.
            Build();
        }

        public override void OnUnregistering()
        {
            colors.Clear();
        }

        void Build()
        {
            colors.Clear();

            new Dye().Setup();

            foreach (var info in stageData.ObjectiveInfos)
            {
                // Objective entries of type None are skipped and create nothing.
                if (info.ObjectiveType != Common.ObjectiveType.None)
                    Objective.Create(info.ObjectiveType).Setup(info);
            }

            // 디자이너가 정한 색은 먼저 알아 두어야 오른쪽/아래쪽 칸과도 매치를 피한다
            foreach (var cell in stageData.Cells)
            {
                if (stageData.GetCellType(cell) == CellType.Color)
                    colors[cell] = stageData.GetCellColor(cell);
                else if (stageData.GetCellType(cell) == CellType.Group)
                    colors[cell] = stageData.GetGroupColor(stageData.GetCellGroup(cell));
            }

            // The fixed y-then-x order makes the fill order independent of how Cells is
            // enumerated. Random cells placed earlier have recorded colors that later cells check
            // against.
            foreach (var cell in stageData.Cells.OrderBy(c => c.y).ThenBy(c => c.x))
            {
                var tile = CreateTile(cell);
                // A cell type with no case in CreateTile gets no tile, and its overlays are
                // skipped as well.
                if (tile == null)
                {
                    continue;
                }

                // A null overlay list counts as empty. Overlays are applied from highest to lowest
                // priority, and each wraps the tile returned by the step before. The tile returned
                // by the last, lowest-priority overlay is the one deployed.
                foreach (var info in (stageData.GetOverlayInfos(cell) ?? new List<OverlayTileInfo>()).OrderByDescending(i => i.Type.GetPriority()))
                {
                    tile = CreateOverlayTile(info, tile);
                }
                tile.Deploy(cell);
            }

            foreach (var cell in stageData.SpawnCells)
            {
                SetupGenerator(cell);
            }

            foreach (var info in stageData.Portals)
            {
                new Portal().Setup(info);
            }

            foreach (var cell in stageData.VentCells)
            {
                new Vent().Setup(cell);
            }

            // Both messages go out only after every tile, generator, portal and vent has been set
            // up, and TileDeployed is dispatched first.
            new Stage.TileDeployed().Dispatch();
            new Stage.DeployFinished().Dispatch();
        }

        void SetupGenerator(PointI cell)
        {
            // Explicit spawn info takes precedence over the spawn type. A spawn type other than
            // Basic or Icecream creates no generator.
            var spawnInfo = stageData.GetSpawnInfo(cell);
            if (spawnInfo != null)
            {
                new SequentialGenerator().Setup(cell, spawnInfo);
                return;
            }

            switch (stageData.GetSpawnType(cell))
            {
                case SpawnType.Basic:
                    new BasicGenerator().Setup(cell);
                    break;
                case SpawnType.Icecream:
                    new IcecreamGenerator().Setup(cell);
                    break;
            }
        }

        Tile CreateTile(PointI cell)
        {
            int level = stageData.GetLevel(cell);
            switch (stageData.GetCellType(cell))
            {
                case CellType.Filled:
                case CellType.FilledLock:
                case CellType.Random:
                case CellType.Random_L:
                    // All four of these types get a randomly picked color that avoids matches.
                    return CreateColorTile(cell, PickColor(cell));
                case CellType.Color:
                    return CreateColorTile(cell, stageData.GetCellColor(cell));
                case CellType.Group:
                    return CreateColorTile(cell, stageData.GetGroupColor(stageData.GetCellGroup(cell)));
                case CellType.Bomb:
                    // A level of zero or less falls back to 1. The same rule is used for dye
                    // bottles and overlays.
                    return BombTile.Spawn(stageData.GetBombType(cell), level > 0 ? level : 1);
                case CellType.Cherry:
                    return CherryTile.Spawn();
                case CellType.Coffee:
                    return CoffeeTile.Spawn();
                case CellType.DyeBottle:
                    return DyeBottleTile.Spawn(level > 0 ? level : 1);
                case CellType.Bulb:
                    return BulbTile.Spawn();
                case CellType.Iron:
                    return IronTile.Spawn(stageData.GetDirection(cell));
                case CellType.Battery:
                    return BatteryTile.Spawn();
                default:
                    return null;
            }
        }

        Tile CreateOverlayTile(OverlayTileInfo info, Tile tile)
        {
            int level = info.Level > 0 ? info.Level : 1;
            switch (info.Type)
            {
                case OverlayTileType.Ice: return IceTile.Spawn(tile, level);
                case OverlayTileType.Pin: return PinTile.Spawn(tile, level);
                case OverlayTileType.Cotton: return CottonTile.Spawn(tile, level);
                case OverlayTileType.Box: return BoxTile.Spawn(tile, level);
                default: return tile;
            }
        }

        ColorTile CreateColorTile(PointI cell, TileColor color)
        {
            // Recording the final color here lets every later cell count this tile when checking
            // for matches.
            colors[cell] = color;
            return ColorTile.Spawn(color);
        }

        TileColor PickColor(PointI cell)
        {
            var color = stageData.RandomPickUsableTileColor();
            // One initial draw plus at most StageBuilderRetryLimit redraws. For example, a limit
            // of 5 allows up to 6 draws. If every draw still makes a match, the last color drawn
            // is kept.
            for (int i = 0; i < StageOptions.StageBuilderRetryLimit && MakesMatch(cell, color); ++i)
            {
                color = stageData.RandomPickUsableTileColor();
            }
            return color;
        }

        /// <summary>
        /// 색이 정해진 둘레 칸과 이어서 가로 3, 세로 3 또는 2x2 사각형이 되는가
        /// </summary>
        bool MakesMatch(PointI cell, TileColor color)
        {
            // The candidate is written into the map before checking so the cell itself counts in
            // every pattern. The last color tested stays in the map until CreateColorTile
            // overwrites it with the chosen color.
            colors[cell] = color;
            // Tests the three 3-long windows containing the cell in each direction. For example,
            // with i = 1 the horizontal window is cell+Left, then one and two Right steps from
            // there.
            for (int i = 0; i < 3; ++i)
            {
                var h = cell + PointI.Left * i;
                var v = cell + PointI.Top * i;
                if (Is(h, color) && Is(h + PointI.Right, color) && Is(h + PointI.Right * 2, color)
                    || Is(v, color) && Is(v + PointI.Bottom, color) && Is(v + PointI.Bottom * 2, color))
                    return true;
            }
            // Tests the four 2x2 squares containing the cell. i = 0 to 3 subtracts (0,0), (1,0),
            // (0,1) and (1,1) to find the square's corner s. For example, i = 3 gives corner
            // cell-(1,1).
            for (int i = 0; i < 4; ++i)
            {
                var s = cell - new PointI(i % 2, i / 2);
                if (Is(s, color) && Is(s + PointI.Right, color) && Is(s + PointI.Bottom, color) && Is(s + PointI.One, color))
                    return true;
            }
            return false;
        }

        bool Is(PointI cell, TileColor color)
        {
            // A cell with no recorded color never counts toward a match. That is the case for
            // random cells not yet placed and for non-color cells.
            return colors.TryGetValue(cell, out var c) && c == color;
        }
    }
}
