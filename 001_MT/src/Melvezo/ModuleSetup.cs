/*
 * Registers the module named by ModuleName with GameSystem at default priority in Awake and
 * unregisters it in OnDestroy. An empty name turns off both steps. Registration is skipped, with
 * an error, if GameSystem is not yet initialized.
 */
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// sets up a module if this game object is loaded by SubGameSystem.Load().
    /// </summary>
    [AddComponentMenu("SUF/View/ModuleSetup")]
    public class ModuleSetup : MonoBehaviour
    {
        public string ModuleName;

        void Awake()
        {
            if (ModuleName.IsNullOrEmpty())
                return;

            if (!GameSystem.IsInitialized) {
                Debug.LogError("ModuleSetup.Awake(): GameSystem not initialized.");
                return;
            }

            GameSystem.DynamicRegisterModule(ModuleName, ModulePriority.Default);
        }

        void OnDestroy()
        {
            if (ModuleName.IsNullOrEmpty())
                return;

            GameSystem.DynamicUnregisterModule(ModuleName);
        }
    }
}
