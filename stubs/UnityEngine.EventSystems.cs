// Stand-in for UnityEngine.EventSystems: the base class of the uGUI components.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange() { }
    }
}
