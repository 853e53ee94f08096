// Stand-in for UIEffect (mob-sakai): the UI effect component the game switches on and off; nothing is drawn headless.
namespace UnityEngine.UI
{
	public class UIEffect : MonoBehaviour
	{
	}
}
