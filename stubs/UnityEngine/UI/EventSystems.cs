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
        public Vector2 position { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static GameObject s_Selected;
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject => s_Selected ? s_Selected : null;

        /// <summary>
        /// Only stores the object in this stub; Unity also sends OnDeselect to the old selection
        /// and OnSelect to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => Select(selected);
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => Select(selected);
        internal static void Select(GameObject selected) => s_Selected = selected;

        // The UI graphics at the pointer's position, front first: the active graphics whose rectangle, where it stands (world
        // coordinates stand for screen points, as for Physics), holds it; of graphics over one another, the one made last.
        public void RaycastAll(PointerEventData eventData, System.Collections.Generic.List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var graphics = FindObjectsOfType<UI.Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var t = graphics[i].rectTransform;
                if (t == null || !graphics[i].isActiveAndEnabled) continue;
                Vector3 p = t.InverseTransformPoint(eventData.position);
                var r = t.rect;
                if (p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height) raycastResults.Add(new RaycastResult { gameObject = graphics[i].gameObject });
            }
        }

        protected void OnEnable() => current = this;
    }
}
