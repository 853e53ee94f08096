// Stand-in for UnityEngine.UI.GraphicRaycaster: switched on and off; no pointer reaches the UI headless.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour { }
}
