/*
 * Holds one Dispatcher per GameObject and initializes it lazily on the first read of the
 * Dispatcher property. Cleanup of the dispatcher does not happen in OnDestroy; it happens in the
 * ILateDestroyed callback after the component is passed to GameSystem.LateDestroy. The static
 * Register and Unregister helpers find the component from a GameObject or a Transform. They then
 * add or remove an object's methods on that dispatcher, always with dispatchFlag set.
 */
using UnityEngine;


namespace Melvezo
{
    /// <summary>
    /// a receiver of the generic dispatch service.
    /// several UnityComponents can dispatch a message to remote destinations through this
    /// instead of of GameSystem.Dispatch().
    /// 
    /// DispatcherNodeComponent, GameObject and NodeForwarder build a complete dispatcher service.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("SUF/UI/DispatcherNodeComponent")]
    public class DispatcherNodeComponent : MonoBehaviour, IDispatcherHolder, ILateDestroyed
    {
        /// <summary>
        /// The first read calls Initialize() once and sets isInitialized, so every caller,
        /// including the static helpers, gets an initialized dispatcher without a separate setup
        /// step.
        /// </summary>
        public Dispatcher Dispatcher { get {
            if(!isInitialized){
                dispatcher.Initialize();
                isInitialized = true;
            }

            return dispatcher;
        } }

        void OnDestroy()
        {
            // No cleanup is done here; the dispatcher is cleaned up in OnLateDestroyed instead.
            GameSystem.LateDestroy(this);
        }

        void ILateDestroyed.OnLateDestroyed()
        {
            dispatcher.Cleanup();
        }

        //////////////////////////////////////////////////////////////////////////
        //

        // utility
        public static bool Register(GameObject gameObj, object obj)
        {
            var compo = gameObj.GetComponent<DispatcherNodeComponent>();
            // When the component is missing, this logs an error with the object's full path and
            // returns false without touching any dispatcher.
            if (compo == null){
                Debug.LogError("DispatcherNodeComponent.Register(): GameObject doesn't have DispatcherNodeComponent: " + gameObj.transform.GetFullName());
                return false;
            }

            Register(compo, obj);
            return true;
        }

        // utility
        public static bool Register(Transform tr, object obj)
        {
            return Register(tr.gameObject, obj);
        }

        // utility
        public static void Register(DispatcherNodeComponent compo, object obj)
        {
            // This goes through the Dispatcher property, so registering may be the call that first
            // initializes the dispatcher.
            compo.Dispatcher.RegisterMethods(obj, dispatchFlag: true);
        }

        // utility.
        public static bool Unregister(GameObject gameObj, object obj)
        {
            var compo = gameObj.GetComponent<DispatcherNodeComponent>();
            if (compo == null){
                Debug.LogError("DispatcherNodeComponent.Register(): GameObject doesn't have DispatcherNodeComponent: " + gameObj.transform.GetFullName());
                return false;
            }

            Unregister(compo, obj);
            return true;
        }

        // utility.
        public static bool Unregister(Transform tr, object obj)
        {
            return Unregister(tr.gameObject, obj);
        }

        // utility
        public static void Unregister(DispatcherNodeComponent compo, object obj)
        {
            compo.Dispatcher.UnregisterMethods(obj, dispatchFlag: true);
        }

        /// <summary>
        /// Set by the first Dispatcher read and never reset afterwards.
        /// </summary>
        bool isInitialized;
        Dispatcher dispatcher = new Dispatcher();
    }
}
