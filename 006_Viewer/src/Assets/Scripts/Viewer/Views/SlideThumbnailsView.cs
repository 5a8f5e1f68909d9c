/*
 * Lays out slide thumbnails in a grid sized to the slide aspect ratio and shows or hides the
 * panel. Init must run before Show, because it sets m_RectTransform and cellSize.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Views
{
    public class SlideThumbnailsView : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_ThumbnailPrefab;

        [SerializeField]
        private RectTransform m_ThumbnailsParent;

        public GameObject ThumbnailPrefab { get => m_ThumbnailPrefab; }
        public RectTransform ThumbnailsParent { get => m_ThumbnailsParent; }

        [SerializeField]
        private GridLayoutGroup m_GridLayoutGroup;

        private RectTransform m_RectTransform { get; set; }
        public bool IsShowed { get; private set; }

        public void Init()
        {
            m_RectTransform = GetComponent<RectTransform>();

            var slideSize = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.SlideSize;
            float cameraRatio = slideSize.x / slideSize.y;
            // Cells are 15% of the screen width, with height set by the slide ratio. A 1000 px
            // screen and a 16:9 slide give 150 × 84.375.
            cellSize = new Vector2(Screen.width * 0.15f, (Screen.width * 0.15f) / cameraRatio);

            m_GridLayoutGroup.padding = new RectOffset(15, 15, 15, 15);
            m_GridLayoutGroup.spacing = new Vector2(0, 15);
            m_GridLayoutGroup.cellSize = cellSize;
        }

        Vector2 cellSize;
        public void Show()
        {

            m_ThumbnailsParent.gameObject.SetActive(true);

            // The extra 30 matches the 15 px left and right padding set in Init.
            m_RectTransform.sizeDelta = new Vector2(cellSize.x + 30, 0);
            IsShowed = true;
        }

        public void Hide()
        {
            m_ThumbnailsParent.gameObject.SetActive(false);
            m_RectTransform.sizeDelta = Vector2.zero;
            IsShowed = false;
        }
    }
}
