/*
 * Boots the game with its editor command link switched on and plays the editor at the other end of
 * a loopback socket. The shipped Assets are copied to a temporary folder with a build config
 * added, and Application.dataPath points at the copy while the test runs. InitialExecution and
 * LastExecution boot the game as a scene would, and Until runs player-loop frames between steps:
 * connect, version handshake, command list, run one command, log reply. The finally block undoes
 * all of it, dataPath included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    // The editor command link as MTBootstrap opens it, with DebugMenu, EnableEditorCommandClient and BuildHostIP set
    // by a build config (SUF/BuildConfig) in a copy of the Assets; the test plays the editor on 127.0.0.1 with the
    // game's own TcpChannel and EditorCommandProtocol.
    [Collection("GameSystem")]
    public class EditorCommandTests
    {
        [Fact]
        public void EditorOnLoopbackShakesHandsGetsTheCommandsAndRunsOne()
        {
            var shipped = Application.dataPath;
            // A new Guid names the folder, so runs never share a copy.
            var assets = Path.Combine(Path.GetTempPath(), "mt-editor-link-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(assets, Path.GetRelativePath(shipped, file));
                // File.Copy does not create folders, so each file's folder is made first.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Directory.CreateDirectory(Path.Combine(assets, "Resources/SUF"));
            File.WriteAllText(Path.Combine(assets, "Resources/SUF/BuildConfig.json"), "{\"KeyValues\":[" +
                "{\"Key\":\"DebugMenu\",\"Value\":\"True\"},{\"Key\":\"EnableEditorCommandClient\",\"Value\":\"True\"}," +
                "{\"Key\":\"BuildHostIP\",\"Value\":\"127.0.0.1\"}]}");
            Application.dataPath = assets;

            GameSystem.Cleanup(); // a fresh start, as a new process has: an earlier boot leaves the system up
            var listener = new TcpListener(IPAddress.Loopback, EditorCommandProtocol.DEFAULT_PORT);
            listener.Start();
            // Script order is set before the components are added, so the two run in their
            // declared order.
            PlayerLoopStandIn.SetExecutionOrder(typeof(InitialExecution), InitialExecution.SCRIPT_EXE_ORDER);
            PlayerLoopStandIn.SetExecutionOrder(typeof(LastExecution), LastExecution.SCRIPT_EXE_ORDER);
            var boot = new GameObject("InitialExecution");
            // Kept inactive while both components are added, then switched on, so both start
            // together.
            boot.SetActive(false);
            boot.AddComponent<LastExecution>();
            boot.AddComponent<InitialExecution>();
            boot.SetActive(true);
            TcpChannel editor = null;
            try
            {
                // Pending turns true once the game has dialled the listener.
                Assert.True(Until(listener.Pending));
                var protocol = new EditorCommandProtocol();
                var received = new List<MessageCore>();
                editor = new TcpChannel();
                editor.Initialize("Editor", listener.AcceptTcpClient());
                editor.Received = packet => received.Add(protocol.ToMessage(packet));

                Assert.True(Until(() => received.OfType<MessageProtocol.Version>().Any()));
                var version = received.OfType<MessageProtocol.Version>().First();
                // The game's Version is answered first; only then does the test wait for its
                // command list.
                editor.Send(protocol.ToPacket(protocol.GetVersionResponseMessage(version)));

                Assert.True(Until(() => received.OfType<DevCommandManager.CommandAdded>().Any(c => c.CommandName == "PrintBuildInfo")));
                Assert.True(GameSystem.FindModule<EditorCommandClient>().IsConnected);

                editor.Send(protocol.ToPacket(new DevCommandManager.ExecuteCommandLineCall { CommandLine = "PrintBuildInfo" }));
                Assert.True(Until(() => received.OfType<MessageLogOutput.Log>().Any(l => l.Message.StartsWith("BuildEnv: "))));
                // Every received packet turned into a message; none gave null.
                Assert.DoesNotContain(null, received);
            }
            finally
            {
                editor?.Close(false);
                listener.Stop();
                UnityEngine.Object.DestroyImmediate(boot);
                GameSystem.Cleanup();
                Application.dataPath = shipped;
                Directory.Delete(assets, true);
            }
        }

        /// <summary>
        /// Runs at most 300 frames; done is checked once more after the loop, so a condition met on
        /// the last frame still counts.
        /// </summary>
        static bool Until(Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); ++i)
                PlayerLoopStandIn.RunFrame();
            return done();
        }
    }
}
