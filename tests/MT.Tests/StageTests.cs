/*
 * Plays a stage to its end through swipe messages. The test first builds a temporary folder whose
 * Resources holds an empty .prefab file for every prefab name it uses. It adds every
 * "FX/Prefab/..." literal found in the game's source, a level copy that cannot be won, and a flat
 * pull animation, then links the real Assets folder inside and points Application.dataPath there.
 * After booting, it gives the loaded prefabs the components the code reads, sets up the domain and
 * dispatches StageEntered. Each move waits for a stable board, picks the first swap that makes a
 * match, and dispatches it. The finally block restores dataPath and the frame time and deletes the
 * folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    // A level played to its end: booted as the host does, the stage set up as AppStateModule's Stage state does
    // (StageDomain, then MT.StageBuilder), swaps sent as StageInputModule.Swipe to Judge. The scene and art are not
    // written: the test makes blank scene objects and blank prefabs (the stand-in's empty GameObject for a .prefab,
    // given the components the code reads) in a Resources folder beside the game's Assets, and 2DRoot/UIRoot objects.
    [Collection("GameSystem")]
    public class StageTests
    {
        // StageDomain.Setup less Frame, whose background texture is art the headless player has not.
        class BlankArtStageDomain : StageDomain
        {
            /// <summary>
            /// Runs BeginSetup, then StageData with the file, then the other domain parts, the
            /// StageBuilder module and the Initialized message, and EndSetup last.
            /// </summary>
            public void Setup(string file)
            {
                BeginSetup();
                StageData.Setup(new StagePlayInfo { StageFileName = file });
                // Calls the parameterless Setup by reflection on each [DomainSetup] field after
                // the first one that GetFields returns, skipping Frame.
                foreach (var f in typeof(StageDomain).GetFields().Where(f => f.IsDefined(typeof(DomainSetupAttribute), false)).Skip(1))
                    if (f.Name != nameof(Frame))
                        f.FieldType.GetMethod("Setup", System.Type.EmptyTypes).Invoke(f.GetValue(this), null);
                // Registered by type name, as a string, rather than by a type reference.
                GameSystem.DynamicRegisterModule("MT.StageBuilder", ModulePriority.Default);
                new Initialized { Domain = this }.Dispatch();
                EndSetup();
            }
        }

        /// <summary>
        /// Each of these gets SpriteRenderer, Sprite and Shadow children once loaded; TileView also
        /// gets a TileView component.
        /// </summary>
        static readonly string[] Prefabs = { "Stage/TileView", "Stage/BoardFill", "Stage/Cell", "Stage/BoardSideTop", "Stage/BoardSideRight",
            "Stage/BoardSideBottom", "Stage/BoardSideLeft", "Stage/BoardCornerOutLT", "Stage/BoardCornerOutRT", "Stage/BoardCornerOutRB",
            "Stage/BoardCornerOutLB", "Stage/Highlight", "UI/CollectingEffect" };

        [Theory]
        [InlineData("Stage0001", true)]
        [InlineData("StageTestLose", false)]
        public void LevelIsPlayedBySwapsToItsEnd(string file, bool cleared)
        {
            // Kept so the finally block can point dataPath back at the real assets.
            var assets = Application.dataPath;
            var root = Directory.CreateTempSubdirectory("mt-stage").FullName;
            // Matches each string literal of the form "FX/Prefab/<word>" in the game's sources, so
            // every effect prefab the code names gets an empty file.
            var fx = Directory.EnumerateFiles(assets + "/../src", "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(FX/Prefab/\\w+)\"").Select(m => m.Groups[1].Value));
            foreach (var name in Prefabs.Append("UI/ObjectiveItem").Concat(fx))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, "Resources", name)));
                File.WriteAllText(Path.Combine(root, "Resources", name + ".prefab"), "");
            }
            // The Level folder receives the copy of Stage0001 that cannot be won.
            Directory.CreateDirectory(Path.Combine(root, "Resources/Level"));
            // a copy of Stage0001 that cannot be won: 3 moves for 99 red tiles
            File.WriteAllText(Path.Combine(root, "Resources/Level/StageTestLose.txt"), File.ReadAllText(assets + "/MT/Resources/Level/Stage0001.txt")
                .Replace("\"MaxActionCount\":20", "\"MaxActionCount\":3").Replace("\"ObjectiveValue\":15", "\"ObjectiveValue\":99"));
            Directory.CreateDirectory(Path.Combine(root, "Resources/Tile/AnimationData"));
            // Two keys, both at value 0, so a pull applies no offset, rotation or scale.
            const string curve = "{\"keys\":[{\"time\":0,\"value\":0},{\"time\":1,\"value\":0}]}";
            File.WriteAllText(Path.Combine(root, "Resources/Tile/AnimationData/PullAnimationData.json"), $"{{\"OffsetCurve\":{curve},\"RotationCurve\":{curve},\"ScaleCurve\":{curve}}}");
            // The link keeps paths under Assets reachable after dataPath moves to the temporary
            // folder.
            Directory.CreateSymbolicLink(Path.Combine(root, "Assets"), assets);
            // From here on, resources are looked up in the temporary folder first.
            Application.dataPath = root;
            // A fixed 1/60 s per frame makes the frame counts below stand for a fixed amount of
            // game time.
            Time.captureDeltaTime = 1 / 60f;

            StartTests.BootWithoutCanvasModules();
            var domain = new BlankArtStageDomain();
            var twoD = new GameObject("2DRoot");
            var ui = new GameObject("UIRoot");
            try
            {
                foreach (var name in Prefabs)
                {
                    // Components are added to the loaded prefab object itself, before the stage
                    // code loads it.
                    var prefab = Resources.Load<GameObject>(name);
                    prefab.AddComponent<SpriteRenderer>();
                    new GameObject("Sprite", typeof(SpriteRenderer)).transform.SetParent(prefab.transform);
                    new GameObject("Shadow", typeof(SpriteRenderer)).transform.SetParent(prefab.transform);
                    if (name == "Stage/TileView")
                        prefab.AddComponent<TileView>();
                }
                var item = Resources.Load<GameObject>("UI/ObjectiveItem");
                new GameObject("Sprite", typeof(UnityEngine.UI.Image)).transform.SetParent(item.transform);
                new GameObject("Text", typeof(UnityEngine.UI.Text)).transform.SetParent(item.transform);
                new GameObject("Complete", typeof(UnityEngine.UI.Image)).transform.SetParent(item.transform);
                item.AddComponent<ObjectiveItem>();
                // Each root gets a Camera child, and UIRoot also gets the two canvases the stage
                // looks for.
                new GameObject("Camera", typeof(Camera)).transform.SetParent(twoD.transform);
                new GameObject("Camera", typeof(Camera)).transform.SetParent(ui.transform);
                new GameObject("StageTutorialCanvas", typeof(Canvas)).transform.SetParent(ui.transform);
                new GameObject("StageEffectCanvas", typeof(Canvas)).transform.SetParent(ui.transform);

                domain.Setup(file);
                // Registered only after Setup, with the domain already built.
                GameSystem.RegisterModule(new DomainModule<StageDomain> { Domain = domain }, ModulePriority.Default);
                GameSystem.RegisterModule(new StageEffectCanvasController(), ModulePriority.Default);
                // what StageEnterDirect does once the board is in place
                domain.Grid.SetActiveArea(0);
                // The remaining steps of entering the stage: the stage is unpaused, the adviser is
                // switched on, and StageEntered is dispatched.
                domain.Stage.IsPaused = false;
                domain.Adviser.SetActive(true);
                new StageDirectorModule.StageEntered().Dispatch();

                var grid = domain.Grid;
                // After 60 frames every active cell must hold a ColorTile, there must be one Tile
                // entity per cell, and no cell may already match.
                Run(60);
                Assert.Equal(grid.ActiveCells.Count, grid.ActiveCells.Count(c => grid.GetTile(c) is ColorTile));
                Assert.Equal(grid.ActiveCells.Count, EntitySystem.Enumerable<Tile>().Count());
                Assert.DoesNotContain(grid.ActiveCells, c => domain.MatchTester.MatchTest(c).Success);
                // At most 20 moves. Stage0001 allows 20 actions and the losing copy allows 3, so
                // both should finish within the loop.
                for (var n = 0; n < 20 && !domain.Stage.IsFinished; ++n)
                {
                    // Waits up to 600 frames for the board to settle before choosing the next
                    // move.
                    for (var i = 0; i < 600 && !domain.Stage.IsStable; ++i)
                        Run(1);
                    // Tries each cell's right and lower neighbour and takes the first active pair
                    // whose swap matches. First throws if no such pair exists.
                    var move = grid.ActiveCells.SelectMany(c => new[] { (c, c.NextRight), (c, c.NextBottom) }).First(m => grid.IsActive(m.Item2) && Matches(domain, m.Item1, m.Item2));
                    new StageInputModule.Swipe { TargetCell = move.Item1, OtherCell = move.Item2 }.Dispatch();
                    Run(1);
                }

                Assert.True(domain.Stage.IsFinished);
                // Stage0001 must be cleared, while the copy with 3 moves against 99 red tiles must
                // end as a loss.
                Assert.Equal(cleared, domain.Stage.Success);
            }
            finally
            {
                // Teardown removes the modules by type, destroys the roots and undoes the dataPath
                // and frame-time changes.
                GameSystem.UnregisterModule<DomainModule<StageDomain>>();
                GameSystem.UnregisterModule<StageEffectCanvasController>();
                Object.DestroyImmediate(twoD);
                Object.DestroyImmediate(ui);
                Application.dataPath = assets;
                Time.captureDeltaTime = 0;
                Directory.Delete(root, true);
            }
        }

        // A swap that matches, tried on the grid the way Adviser tries its hints.
        static bool Matches(StageDomain domain, PointI a, PointI b)
        {
            // Swaps, tests both cells, then swaps back, so the grid is left as it was whatever the
            // result.
            domain.Grid.Swap(a, b);
            var matches = domain.MatchTester.MatchTest(a).Success || domain.MatchTester.MatchTest(b).Success;
            domain.Grid.Swap(a, b);
            return matches;
        }

        static void Run(int frames)
        {
            for (var i = 0; i < frames; ++i)
                PlayerLoopStandIn.RunFrame();
        }
    }
}
