/*
 * Tests that GameSystem.RegisterModule fills a module's attribute-marked fields: Injection fields
 * from modules already registered, PostInjection fields also when a matching module registers
 * later, and SceneObject fields from a hierarchy path; unregistering clears them again. Other
 * tests cover entity Setup with parts that name each other and IniData parsing of sections and
 * keys. The constructor re-initializes GameSystem before each test.
 */
using Melvezo;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    // Modules registered the way MTBootstrap registers them: GameSystem.RegisterModule(module, ModulePriority.Default).
    [Collection("GameSystem")]
    public class InjectionTests
    {
        public class ServiceModule : Module
        {
        }

        public class ClientModule : Module
        {
            /// <summary>
            /// The service is registered before the client, so this is filled during the client's
            /// registration.
            /// </summary>
            [Injection] public ServiceModule Service;
        }

        public class MissingClientModule : Module
        {
            /// <summary>
            /// No ServiceModule is registered, so this stays null and registration still succeeds.
            /// </summary>
            [Injection] public ServiceModule Service;
        }

        public class LateClientModule : Module
        {
            /// <summary>
            /// This is filled when a ServiceModule registers after the client and cleared again
            /// when that module unregisters.
            /// </summary>
            [PostInjection] public ServiceModule Service;
        }

        public class SceneModule : Module
        {
            /// <summary>
            /// The path starts at a root object and names each child down to the target; an
            /// unmatched path such as Missing leaves the field null.
            /// </summary>
            [SceneObject("InjectionTestRoot/Canvas/Panel")] public Transform Panel;
            [SceneObject("InjectionTestRoot/Canvas/NoSuchPanel")] public Transform Missing;
        }

        public class Owner : ResettableEntity
        {
            /// <summary>
            /// Setup constructs a Member for this field.
            /// </summary>
            [Part] public Member Member;
            protected override bool OnSetup() { return true; }
            protected override void OnCleanup() { }
        }

        public class Member : ResettableEntity
        {
            /// <summary>
            /// With AutoConstruct off, the Member's Setup does not construct an Owner back; the
            /// test checks this stays null.
            /// </summary>
            [Part(AutoConstruct = false)] public Owner Owner;
            protected override bool OnSetup() { return true; }
            protected override void OnCleanup() { }
        }

        public InjectionTests()
        {
            GameSystem.Initialize();
        }

        [Fact]
        public void InjectionFieldGetsTheRegisteredModule()
        {
            var service = new ServiceModule();
            var client = new ClientModule();
            GameSystem.RegisterModule(service, ModulePriority.Default);
            GameSystem.RegisterModule(client, ModulePriority.Default);

            Assert.Same(service, client.Service);
            Assert.Same(client, GameSystem.FindModule<ClientModule>());

            GameSystem.UnregisterModule(client);
            GameSystem.UnregisterModule(service);
            // Unregistering the module that was injected resets the client's field to null.
            Assert.Null(client.Service);
        }

        [Fact]
        public void InjectionFieldStaysNullWhenNothingIsRegistered()
        {
            var client = new MissingClientModule();
            GameSystem.RegisterModule(client, ModulePriority.Default);

            Assert.Null(client.Service);

            GameSystem.UnregisterModule(client);
        }

        [Fact]
        public void PostInjectionFieldIsFilledWhenTheModuleComesLater()
        {
            var client = new LateClientModule();
            GameSystem.RegisterModule(client, ModulePriority.Default);
            Assert.Null(client.Service);

            var service = new ServiceModule();
            GameSystem.RegisterModule(service, ModulePriority.Default);
            Assert.Same(service, client.Service);

            GameSystem.UnregisterModule(service);
            Assert.Null(client.Service);
            GameSystem.UnregisterModule(client);
        }

        [Fact]
        public void SceneObjectFieldGetsTheObjectAtTheHierarchyPath()
        {
            var root = new GameObject("InjectionTestRoot");
            var canvas = new GameObject("Canvas");
            var panel = new GameObject("Panel");
            canvas.transform.SetParent(root.transform, false);
            panel.transform.SetParent(canvas.transform, false);

            var module = new SceneModule();
            GameSystem.RegisterModule(module, ModulePriority.Default);

            Assert.Same(panel.transform, module.Panel);
            Assert.Null(module.Missing);

            GameSystem.UnregisterModule(module);
            Assert.Null(module.Panel);
            // The hierarchy is removed so later tests cannot resolve this path.
            Object.DestroyImmediate(root);
        }

        // Two entities that name each other as parts: Setup constructs the owner's part and ends.
        [Fact]
        public void EntitySetupConstructsThePartsOfEntitiesThatNameEachOther()
        {
            var owner = new Owner();
            owner.Setup();

            Assert.NotNull(owner.Member);
            Assert.Null(owner.Member.Owner);
            owner.Cleanup();
        }

        [Fact]
        public void IniDataFindsKeysBySectionAndName()
        {
            // The leading comment line is skipped, the trailing "; comment" is cut from the value,
            // spaces around '=' are trimmed, and keys are found as "Section.Key".
            var ini = new IniData("; settings\n[Server]\nHost = example.local ; comment\nPort=8080\n\n[Client]\nName = mt\n");

            Assert.Equal(2, ini.Sections.Count);
            Assert.Equal("example.local", ini.FindKey("Server.Host"));
            Assert.Equal("8080", ini.FindKey("Server.Port"));
            Assert.Equal("mt", ini.FindKey("Client.Name"));
        }

        [Fact]
        public void IniDataSkipsBadLinesAndMissesUnknownKeys()
        {
            // Three lines are dropped: the key before any section, the line without '=', and
            // "=NoKey" with an empty key. Only "Key = value" remains, and a name with no dot finds
            // nothing.
            var ini = new IniData("Orphan = 1\n[Main]\nnot a key value\n=NoKey\nKey = value\n");

            Assert.Single(ini.Sections);
            Assert.Single(ini.FindSection("Main").KeyValues);
            Assert.Null(ini.FindKey("Main.Orphan"));
            Assert.Null(ini.FindKey("Main.Missing"));
            Assert.Null(ini.FindKey("NoSection"));
        }
    }
}
