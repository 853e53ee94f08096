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
        }

        // The boot scene's GameObject, woken once a test run and kept: like Unity's, the game's static tables load once a process.
        internal static void Boot()
        {
            if (InitialExecution.IsWorking)
                return;
            PlayerLoopStandIn.SetExecutionOrder(typeof(InitialExecution), InitialExecution.SCRIPT_EXE_ORDER);
            PlayerLoopStandIn.SetExecutionOrder(typeof(LastExecution), LastExecution.SCRIPT_EXE_ORDER);
            var boot = new GameObject("InitialExecution");
            boot.SetActive(false);
            boot.AddComponent<LastExecution>();
            boot.AddComponent<InitialExecution>();
            boot.SetActive(true);
        }
    }
}
