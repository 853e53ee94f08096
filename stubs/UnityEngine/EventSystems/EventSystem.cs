// Stand-in for UnityEngine.EventSystems.EventSystem: holds its settings; no pointer reaches the UI headless.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;

        protected override void OnEnable()
        {
            if (current == null)
                current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
