/*
 * Handles messages that add or remove modules on the Cord captured from Cord.Current in
 * OnRegistered. Cord.Main installs it on every Cord.
 */
namespace Melvezo
{
    public class CordManageModule : Module
    {
        public class RegisterModuleCall : MessageBase
        {
            public IModule Module;
            public int Priority = 3000;
        }

        public class UnregisterModuleCall : MessageBase
        {
            public IModule Module;
            public System.Type ModuleType;
        }

        Cord curCord;

        public override void OnRegistered()
        {
            curCord = Cord.Current;
        }

        [Handler]
        void Handler(RegisterModuleCall call)
        {
            curCord.RegisterModule(call.Module, call.Priority);
        }

        [Handler]
        void Handler(UnregisterModuleCall call)
        {
            // A set Module takes precedence; ModuleType is looked up only when Module is null.
            var module = call.Module ?? curCord.ModuleManager.Find(call.ModuleType);
            curCord.UnregisterModule(module);
        }
    }
}
