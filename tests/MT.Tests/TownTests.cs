using System;
using System.IO;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    // A town cutscene played through TownCutscene, tapped through the scene's cutscene canvas the way the game's
    // buttons send clicks (InputAssistant under the canvas's UIEventPrefix). The canvas and its buttons are blank
    // stand-ins for the scene's UIRoot/CutsceneCanvas, off as in the scene; the cutscene file is written by the
    // test: one sound after a long delay.
    [Collection("GameSystem")]
    public class TownTests
    {
        [Fact]
        public void CutsceneShowsItsCanvasAndEndsOnATapOfItsSkipButton()
        {
            GameSystem.Initialize();
            var dataPath = Application.dataPath;
            var dir = Path.Combine(Path.GetTempPath(), "mt-town-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Resources/Cutscene/TownCutscene"));
            File.WriteAllText(Path.Combine(dir, "Resources/Cutscene/TownCutscene/TapTest.json"),
                "{\"Actions\":[{\"Type\":\"Sound\",\"SoundName\":\"Tap\",\"Repeat\":1,\"Timing\":\"Sequential\",\"Delay\":600.0}]}");
            Application.dataPath = dir;
            Model.GameDB.TownCutsceneTable.IdMap["tap_test"] = new Model.TownCutsceneRow { Id = "tap_test", File = "TapTest" };

            var root = new GameObject("UIRoot");
            var canvas = new GameObject("CutsceneCanvas", typeof(RectTransform), typeof(Canvas), typeof(UIEventPrefix));
            canvas.transform.SetParent(root.transform, false);
            new GameObject("AutoPlayToggle", typeof(RectTransform)).transform.SetParent(canvas.transform, false);
            var skip = new GameObject("SkipButton", typeof(RectTransform), typeof(Button), typeof(InputAssistant));
            skip.transform.SetParent(canvas.transform, false);
            skip.SetActive(false);
            canvas.SetActive(false);

            var cutscene = new TownCutscene();
            GameSystem.RegisterModule(cutscene, ModulePriority.Default);
            try
            {
                var chore = cutscene.Play("tap_test", true, true, true, false);
                RunFrames(3);
                Assert.True(cutscene.IsOnPlaying());
                Assert.True(canvas.activeSelf);
                Assert.True(skip.activeSelf);

                skip.GetComponent<Button>().onClick.Invoke();
                RunFrames(3);
                Assert.False(chore.IsExecuting);
                Assert.False(cutscene.IsOnPlaying());
                Assert.False(canvas.activeSelf);
            }
            finally
            {
                GameSystem.UnregisterModule(cutscene);
                UnityEngine.Object.DestroyImmediate(root);
                Model.GameDB.TownCutsceneTable.IdMap.Remove("tap_test");
                Application.dataPath = dataPath;
                Directory.Delete(dir, true);
            }
        }

        static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                PlayerLoopStandIn.RunFrame();
                GameSystem.Update();
                GameSystem.LastUpdate();
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
            }
        }
    }
}
