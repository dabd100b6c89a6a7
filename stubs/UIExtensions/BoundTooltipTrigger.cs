// Stand-in for the UI Extensions' bound tooltip (UnityEngine.UI.Extensions): a plain stand-in holding the
// text its tooltip shows on hover.
namespace UnityEngine.UI.Extensions
{
    public class BoundTooltipTrigger : MonoBehaviour
    {
        public string text = "";
    }
}
