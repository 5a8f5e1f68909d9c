// Stand-in for the Unity engine: UnityEngine.EventSystems (selection and pointer events; the player's commands stand in for the pointer).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : UIBehaviour
    {
        private static GameObject s_Selected;
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject => s_Selected ? s_Selected : null;

        public void SetSelectedGameObject(GameObject selected) => Select(selected);
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => Select(selected);
        internal static void Select(GameObject selected) => s_Selected = selected;

        protected void OnEnable() => current = this;
    }
}
