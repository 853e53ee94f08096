/*
 * Runs a set of one-shot setup actions in Awake, each switched on by its own bool field. The
 * actions log the object, deactivate its direct children, activate listed objects, move itself or
 * its children under an object found by TargetParentPath, and dispatch a Loaded message. The order
 * in Awake is fixed, so children are disabled before the listed targets are activated and before
 * any reparenting. If Suicide is set, the GameObject is destroyed in Start, after all the Awake
 * work has finished.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// attatch this to an attachment.
    /// whether the attatchment always alives depends on Suicide flag.
    /// </summary>
    [AddComponentMenu("SUF/LoadedEntity")]
    public class LoadedEntity: MonoBehaviour
    {
        public string EventName;
        public bool LoadedEvent = true;
        public bool Suicide;       // Destroy this game object after processing.
        public bool DisableChildren;
        public bool Activate;
        public List<GameObject> ActivateTargets = new List<GameObject>();
        public bool Attach;
        public bool HandOverChildren;
        public string TargetParentPath; // for Attach & HandOverChildren.
        public bool DebugLog;

        //////////////////////////////////////////////////////////////////////////
        //

        void Awake()
        {
            Process_DebugLog();
            Process_DisableChildren();
            Process_Activate();
            Process_Attach();
            // Runs after Process_Attach. When both Attach and HandOverChildren are set, only the
            // attach takes effect, and this step logs an error.
            Process_HandOverChildren();
            Process_LoadedEvent();
        }

        void Start()
        {
            if(Suicide)
                Object.Destroy(this.gameObject);
        }

        void Process_DebugLog()
        {
            if (!DebugLog)
                return;

            Debug.Log("LoadedEntity.Awake(): " + transform.GetFullName());
        }

        void Process_LoadedEvent()
        {
            if (!LoadedEvent)
                return;

            // send the Loaded event to our self.
            var msg = new Loaded(){ GameObject = gameObject };
            // The message is dispatched under EventName, or under the GameObject's name when
            // EventName is null or empty.
            GameSystem.Dispatch(msg, EventName.IsNullOrEmpty()? name : EventName);
        }

        void Process_DisableChildren()
        {
            if (!DisableChildren)
                return;

            var parentTr = transform;
            // Only direct children are deactivated, and childCount is read once before the loop.
            for(int ii=0, ie=parentTr.childCount; ii<ie; ++ii)
                parentTr.GetChild(ii).gameObject.SetActive(false);
        }

        void Process_Activate()
        {
            if (!Activate)
                return;

            for(int ii=0, ie=ActivateTargets.Count; ii<ie; ++ii)
				ActivateTargets[ii].SetActive(true);
        }

        void Process_Attach()
        {
            if (!Attach)
                return;

            var targetObj = FindTarget();
            if (targetObj != null)
                transform.SetParent(targetObj.transform, false);
            else
                Debug.LogError("LoadedEntity.Process_Attach(): Can't find the target: " + TargetParentPath);
        }

        void Process_HandOverChildren()
        {
            if (!HandOverChildren)
                return;

            if(Attach){
                Debug.LogError("LoadedEntity.Process_HandOverChildren(): Attach & HandOver shouldn't be true simultaneously");
                return;
            }

            var targetObj = FindTarget();
            if (targetObj != null){
                var targetTr = targetObj.transform;
                var parentTr = transform;
                // Walks from the last child down, because each SetParent removes a child from this
                // transform and would shift the indices of the children after it. With 3 children,
                // indices 2, 1 and 0 are moved in turn.
                for(int ii = parentTr.childCount-1; ii >= 0; --ii){
                    var childTr = parentTr.GetChild(ii);
                    childTr.SetParent(targetTr, false);
                }
            }
            else
                Debug.LogError("LoadedEntity.Process_HandOverChildren(): Can't find the target: " + TargetParentPath);
        }

        GameObject FindTarget()
        {
            // An empty path gives null, which both callers report as a target they can't find;
            // GameObject.Find also returns null when nothing matches.
            if (!TargetParentPath.IsNullOrEmpty())
                return GameObject.Find(TargetParentPath);

            return null;
        }

        /// <summary>
        /// message.
        /// </summary>
        public class Loaded: MessageBase
        {
            public GameObject GameObject;
        }
    }
}
