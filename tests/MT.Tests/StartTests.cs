using System.Collections.Generic;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    // The start as the host does it: the boot scene's GameObject with LastExecution and InitialExecution, then frames.
    [Collection("GameSystem")]
    public class StartTests
    {
        [Fact]
        public void BootRegistersTheGameModulesAndLoadsTheShippedTables()
        {
            Boot();
            for (var i = 0; i < 10; ++i)
                PlayerLoopStandIn.RunFrame();

            Assert.NotNull(GameSystem.FindModule<AppStateModule>());
            Assert.NotNull(GameSystem.FindModule<ToyModule>());
            Assert.NotNull(GameSystem.FindModule<MT.ServerModule>());
            Assert.NotNull(GameSystem.FindModule<MT.BillingModule>());
            Assert.NotNull(GameSystem.FindModule<MT.Heart>());

            Assert.True(Model.GameDB.IsInitialized);
            Assert.Equal("Stage0001", Model.GameDB.FindStage(1, "Main").File);
            Assert.NotEmpty(Model.GameDB.TextTable.Rows);
            // every character's spine has its row, and its default jacket its CharacterParts row
            Assert.All(Model.GameDB.CharacterTable.Rows, c => Assert.NotNull(Model.GameDB.CharacterPartsTable[Model.SpineDB.GetRow(c.Spine).Info.Jacket]));
            Assert.NotEmpty(Model.ColorPresetDB.BodyPreset.Items);
            Assert.NotEmpty(Model.ColorPresetDB.PupilPreset.Items);
            // the town map of the one region
            var town = new MT.TownWorld(new Dictionary<string, UnityEngine.U2D.SpriteAtlas>());
            Assert.True(MT.TownStorage.Load($"Assets/MT/Resources/Town/Data/{Model.GameDB.RegionTable.Rows[0].Maps[0]}.json", town));
            Assert.NotEmpty(town.CharacterList);
        }

        // The boot scene's GameObject, woken once a test run and kept: like Unity's, the game's static tables load once a process.
        internal static void Boot()
        {
            // Booting is done once a process; later calls return here once InitialExecution is
            // already working.
            if (InitialExecution.IsWorking)
                return;
            // a new player: saves and PlayerPrefs in a folder of this run's own
            Application.persistentDataPath = Directory.CreateTempSubdirectory("mt-data").FullName;
            // The execution orders are set before the components exist, so both run in their
            // script order from their first frame.
            PlayerLoopStandIn.SetExecutionOrder(typeof(InitialExecution), InitialExecution.SCRIPT_EXE_ORDER);
            PlayerLoopStandIn.SetExecutionOrder(typeof(LastExecution), LastExecution.SCRIPT_EXE_ORDER);
            var boot = new GameObject("InitialExecution");
            // The object stays inactive until both components are on it, so neither wakes without
            // the other.
            boot.SetActive(false);
            boot.AddComponent<LastExecution>();
            boot.AddComponent<InitialExecution>();
            boot.SetActive(true);
        }

        // Booted, less the modules whose Update throws every frame on their missing canvas, which ends the frame's module updates.
        internal static void BootWithoutCanvasModules()
        {
            Boot();
            GameSystem.UnregisterModule<LogCanvasController>();
            GameSystem.UnregisterModule<SplashScreenController>();
            // DebugMenuCanvasController is unregistered only after 30 frames of the booted game.
            for (var i = 0; i < 30; ++i)
                PlayerLoopStandIn.RunFrame();
            GameSystem.UnregisterModule<DebugMenuCanvasController>();
        }

        // The wardrobe's sale table: Save writes the shipped file that Load reads, and Load reads what Save wrote.
        [Fact]
        public void CostumeSaleDBSavesTheFileItLoads()
        {
            Model.CostumeSaleDB.Load();
            // The shipped file is read first, so that the finally block can write it back even if
            // Save or an assertion fails.
            var path = UnityPath.ProjectToFullPath(Model.CostumeSaleDB.DB_SAVE_PATH);
            var shipped = File.ReadAllText(path);
            Assert.Equal(shipped, ResourcesEx.LoadText(Model.CostumeSaleDB.DB_SAVE_PATH));
            try
            {
                Model.CostumeSaleDB.Save();
                var rows = new Dictionary<string, Model.CostumeSaleRow>();
                JsonUtilityEx.FromJson(rows, File.ReadAllText(path));
                Assert.NotEmpty(rows);
                // Save writes one row for each of the table's unique keys.
                Assert.Equal(Model.CostumeSaleDB.GetAllUniqueKeys(true), rows.Keys);
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void PrefabPoolSpawnsAPooledObjectShown()
        {
            const string name = "DLC/CommonSoundGroups"; // a shipped prefab under Assets/MT/Resources
            // The pool is unloaded first, so the first Spawn makes a new object rather than
            // reusing one from an earlier test.
            PrefabPool.Unload(name);
            var first = PrefabPool.Spawn(name);
            Assert.True(first.activeSelf);
            PrefabPool.Despawn(first);
            Assert.False(first.activeSelf);

            var again = PrefabPool.Spawn(name);
            // After a Despawn, a Spawn of the same name hands back the same object, shown again.
            Assert.Same(first, again);
            Assert.True(again.activeSelf);
            PrefabPool.Unload(name);
        }
    }
}
