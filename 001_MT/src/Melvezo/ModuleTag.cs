/*
 * Walks a Transform hierarchy recursively and registers, at default priority, the module named by
 * each ModuleTag it finds, or unregisters them. Register handles a node before its children, while
 * Unregister handles the children first, so unregistration runs in the reverse of registration
 * order. Nodes with no tag or an empty name are skipped.
 */
using UnityEngine;


namespace Melvezo
{
    [AddComponentMenu("SUF/View/ModuleTag")]
    public class ModuleTag : MonoBehaviour
    {
        public string ModuleName;

        public static void Register(Transform tr)
        {
            var tag = tr.GetComponent<ModuleTag>();
            if(tag != null && !tag.ModuleName.IsNullOrEmpty())
                GameSystem.DynamicRegisterModule(tag.ModuleName, ModulePriority.Default);

            for(int ii=0, ie=tr.childCount; ii<ie; ++ii)
                Register(tr.GetChild(ii));
        }

        public static void Unregister(Transform tr)
        {
            for(int ii=0, ie=tr.childCount; ii<ie; ++ii)
                Unregister(tr.GetChild(ii));

            var tag = tr.GetComponent<ModuleTag>();
            if(tag != null && !tag.ModuleName.IsNullOrEmpty())
                GameSystem.DynamicUnregisterModule(tag.ModuleName);
        }
    }
}
