using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// marks an instance created from a named prefab.
    /// </summary>
    public class PrefabTag : MonoBehaviour
    {
        public string PrefabName;
        public bool UsePool;
        public bool DebugFlag;

        void OnDestroy()
        {
            // Only logs, and only when DebugFlag is set. It never prevents the destroy.
            if (DebugFlag)
                Debug.Log("Pooled prefab destroyed: " + transform.GetFullName());
        }
    }
}
