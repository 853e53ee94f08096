// Stand-in for UnityEngine.EventSystems.UIBehaviour: base of the UI components, with the overridable Unity messages.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
