// Stand-in for Unity's UnityEngine.UI.Outline: a mesh effect on a graphic; it only keeps its enabled state (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Outline : UIBehaviour
    {
    }
}
