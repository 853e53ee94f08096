/*
 * Checks the match-3 rules against the BoardTest stage: StageFile parsing and its write-read round
 * trip, then boards built by SetupBoard and Lay and tested with MatchTester at one origin cell.
 * xUnit makes a new instance for every test, so each test gets fresh fields and its own
 * GameSystem.Initialize. Dispose releases each laid piece from the grid, then cleans up tester,
 * gravity, grid and stageData, the reverse of SetupBoard's order. Lay needs SetupBoard first,
 * since it occupies cells of the grid set up there.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Xunit;

namespace MT.Tests
{
    // The match-3 board rules through the game's own StageFile, StageData, Grid and MatchTester.
    // The stage file is 001_MT/Assets/MT/Resources/Level/BoardTest.txt: an 8x8 board, every cell Filled
    // except (1,1) a blue Color cell and (2,2) a Round bomb, an ice overlay (level 1) on (3,3),
    // 5 colours, 20 moves, objectives "30 red" and "4 ice".
    [Collection("GameSystem")]
    public class BoardTests : IDisposable
    {
        const string STAGE = "BoardTest";

        // A plain coloured piece for laying out boards: matches pieces of its colour, always idle, never falls.
        // (The game's ColorTile needs its prefab view, which the headless player has no prefab for.)
        class Piece : Tile
        {
            public TileColor Color;

            /// <summary>
            /// Never assigned, so a Piece carries no view.
            /// </summary>
            public override TileView View { get; protected set; }

            public void Setup(TileColor color)
            {
                BeginSetup();
                OnSetup();
                Color = color;
                EndSetup();
            }

            public override bool IsKindOfIdleState() => true;
            public override bool IsDroppable() => false;
            /// <summary>
            /// Only another Piece of the same colour counts; any other kind of tile never matches.
            /// </summary>
            public override bool IsSameKindOfTarget(Tile tile) => tile is Piece piece && piece.Color == Color;
            public override bool IsMatchable(Tile tile) => IsSameKindOfTarget(tile);
        }

        readonly StageData stageData = new StageData();
        readonly Grid grid = new Grid();
        readonly Gravity gravity = new Gravity();
        readonly MatchTester tester = new MatchTester();
        readonly List<Piece> pieces = new List<Piece>();

        public BoardTests()
        {
            GameSystem.Initialize();
        }

        /// <summary>
        /// Pieces leave the grid before grid.Cleanup runs; for tests that never call Lay the list
        /// is empty and only the cleanups run.
        /// </summary>
        public void Dispose()
        {
            foreach (var piece in pieces)
            {
                grid.Unoccupy(piece);
                piece.Cleanup();
            }
            tester.Cleanup();
            gravity.Cleanup();
            grid.Cleanup();
            stageData.Cleanup();
        }

        [Fact]
        public void StageFileIsReadIntoCellsColoursBombsAndObjectives()
        {
            var file = StageFile.Load(STAGE);

            Assert.NotNull(file);
            Assert.Equal(new PointI(8, 8), file.Size);
            Assert.Equal(5, file.UsableColorCount);
            Assert.Equal(20, file.MaxActionCount);
            // 64 cells is the full 8x8 board, so every cell is listed.
            Assert.Equal(64, file.Cells.Count);
            Assert.Equal(8, file.SpawnCells.Count);
            Assert.Equal(CellType.Filled, file.CellTypes[new PointI(0, 0)]);
            Assert.Equal(CellType.Color, file.CellTypes[new PointI(1, 1)]);
            Assert.Equal(TileColor.Blue, file.ColorInfo[new PointI(1, 1)]);
            Assert.Equal(CellType.Bomb, file.CellTypes[new PointI(2, 2)]);
            Assert.Equal(BombType.Round, file.BombInfo[new PointI(2, 2)]);
            // Assert.Single fails unless exactly one overlay sits on (3,3), and returns that
            // overlay.
            var ice = Assert.Single(file.OverlayTiles[new PointI(3, 3)]);
            Assert.Equal(OverlayTileType.Ice, ice.Type);
            Assert.Equal(1, ice.Level);

            Assert.Equal(2, file.Objectives.Count);
            Assert.Equal(Common.ObjectiveType.Color, file.Objectives[0].ObjectiveType);
            // ObjectiveColor holds the colour as an int, so the enum is cast for the comparison.
            Assert.Equal((int)TileColor.Red, file.Objectives[0].ObjectiveColor);
            Assert.Equal(30, file.Objectives[0].ObjectiveValue);
            Assert.Equal(Common.ObjectiveType.Ice, file.Objectives[1].ObjectiveType);
            Assert.Equal(4, file.Objectives[1].ObjectiveValue);
        }

        [Fact]
        public void StageFileSurvivesItsOwnWriteAndRead()
        {
            var file = StageFile.Load(STAGE);
            var copy = new StageFile();
            // A fresh StageFile is filled only from the serialized form, so each collection
            // compared below must survive Serialize and Deserialize.
            copy.Deserialize(file.Serialize());

            Assert.Equal(file.Cells, copy.Cells);
            Assert.Equal(file.CellTypes, copy.CellTypes);
            Assert.Equal(file.ColorInfo, copy.ColorInfo);
            Assert.Equal(file.BombInfo, copy.BombInfo);
            Assert.Equal(file.Objectives, copy.Objectives);
        }

        [Fact]
        public void MissingStageFileGivesNull()
        {
            // An unknown stage name gives null rather than an exception.
            Assert.Null(StageFile.Load("NoSuchStage"));
        }

        [Fact]
        public void StageDataTakesTheBoardFromTheFile()
        {
            SetupBoard();

            Assert.Equal(new PointI(8, 8), stageData.Size);
            Assert.Equal(5, stageData.UsableColorCount);
            Assert.Equal(20, stageData.MaxActionCount);
            Assert.False(stageData.IsBlocked(new PointI(7, 7)));
            // (7,7) is the last cell inside 8x8 and open; (8,0) is one column past the right edge
            // and counts as blocked.
            Assert.True(stageData.IsBlocked(new PointI(8, 0)));
            Assert.Equal(TileColor.Blue, stageData.GetCellColor(new PointI(1, 1)));
            Assert.True(grid.IsActive(new PointI(0, 0)));
        }

        // Board rows top to bottom: a letter is a piece of that colour (R, G, B, Y), '.' an empty cell.
        // The origin is the cell tested; a match gives the bomb the game makes of it and the cells it takes.
        [Theory]
        [InlineData("horizontal 3", "RRR", 0, 0, BombType.None, 3)]
        [InlineData("horizontal 4", "RRRR", 1, 0, BombType.Vertical, 4)]
        [InlineData("horizontal 5", "RRRRR", 2, 0, BombType.Cube, 5)]
        [InlineData("vertical 3", "G/G/G", 0, 1, BombType.None, 3)]
        [InlineData("vertical 4", "G/G/G/G", 0, 0, BombType.Horizontal, 4)]
        [InlineData("L", "B../B../BBB", 0, 2, BombType.Round, 5)]
        [InlineData("T", "YYY/.Y./.Y.", 1, 0, BombType.Round, 5)]
        [InlineData("square", "RR/RR", 0, 0, BombType.Homing, 4)]
        public void MatchTesterFindsTheShape(string shape, string board, int x, int y, BombType bomb, int cellCount)
        {
            SetupBoard();
            Lay(board);

            // Example "horizontal 4": Lay puts red pieces on (0,0) to (3,0); testing (1,0) gives a
            // Vertical bomb over 4 cells, while the 4-long column gives a Horizontal one.
            var result = tester.MatchTest(new PointI(x, y));

            Assert.True(result.Success, shape);
            Assert.Equal(bomb, result.BombType);
            var cells = new List<PointI>();
            // GetTiles fills the list with every matched cell, the origin included.
            result.GetTiles(cells);
            Assert.Equal(cellCount, cells.Count);
        }

        [Theory]
        [InlineData("RGR/GRG/RGR", 1, 1)]
        [InlineData("RR.R", 1, 0)]
        [InlineData("RRG/GGR", 0, 0)]
        public void MatchTesterFindsNothingWithoutThreeInARowOrASquare(string board, int x, int y)
        {
            SetupBoard();
            Lay(board);

            // In "RRG/GGR" the red at (0,0) has one red to its right and green below, and the 2x2
            // block mixes red and green, so no match is found.
            var result = tester.MatchTest(new PointI(x, y));

            Assert.False(result.Success);
            Assert.Equal(BombType.None, result.BombType);
        }

        void SetupBoard()
        {
            // Loads BoardTest through StagePlayInfo, then brings up grid with active area 0,
            // gravity and tester on top of it.
            stageData.Setup(new StagePlayInfo { StageFileName = STAGE });
            grid.Setup();
            grid.SetActiveArea(0);
            gravity.Setup();
            tester.Setup();
        }

        void Lay(string board)
        {
            // Rows are split on '/': the row index is y, counting down from the top, and the
            // character index is x.
            var rows = board.Split('/');
            for (int y = 0; y < rows.Length; ++y)
            {
                for (int x = 0; x < rows[y].Length; ++x)
                {
                    var c = rows[y][x];
                    if (c == '.')
                        continue;

                    var piece = new Piece();
                    // Any letter other than R, G or B, Y included, gives a yellow piece.
                    piece.Setup(c == 'R' ? TileColor.Red : c == 'G' ? TileColor.Green : c == 'B' ? TileColor.Blue : TileColor.Yellow);
                    // The test fails at once if the grid refuses a cell; each piece is kept so
                    // Dispose can release it.
                    Assert.True(grid.Occupy(piece, new PointI(x, y)));
                    pieces.Add(piece);
                }
            }
        }

        // A stage whose file cannot be loaded falls back to the 11x9 all-filled default board.
        [Fact]
        public void MissingStageFileGivesTheDefaultBoard()
        {
            stageData.Setup(new StagePlayInfo { StageFileName = "NoSuchStage" });

            Assert.Equal(new PointI(11, 9), stageData.Size);
            // (10,8) is the far corner of the 11x9 board and is not blocked.
            Assert.False(stageData.IsBlocked(new PointI(10, 8)));
        }

        // The stronger bomb wins whichever side it is compared from.
        [Fact]
        public void StrongerBombMatchComparesBetterFromEitherSide()
        {
            // The Cube result spans 2 cells left and 2 right, 5 in a row; the Round one joins a
            // row and a column, 2 cells right and 2 down.
            var cube = new MatchTestResult { Success = true, BombType = BombType.Cube, MatchHorizontal = true, MatchLeft = 2, MatchRight = 2 };
            var round = new MatchTestResult { Success = true, BombType = BombType.Round, MatchHorizontal = true, MatchVertical = true, MatchRight = 2, MatchBottom = 2 };

            // A negative result means the first argument ranks ahead, so the Cube comes first in
            // both argument orders.
            Assert.True(MatchTestResult.Compare(cube, round) < 0);
            Assert.True(MatchTestResult.Compare(round, cube) > 0);
        }
    }
}
