// Stand-in for UnityEngine.UI.BaseMeshEffect / Shadow / Outline: text effects that are switched on and off; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect { }

    public class Outline : Shadow { }
}
