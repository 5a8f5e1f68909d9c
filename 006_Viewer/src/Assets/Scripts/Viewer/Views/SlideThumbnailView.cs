/*
 * A thumbnail button that shows a slide ID and goes to that slide when clicked.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Views
{
    public class SlideThumbnailView : MonoBehaviour
    {
        [SerializeField]
        private Button m_Button;

        [SerializeField]
        private TMP_Text m_Text;

        private int m_TargetSlideID { get; set; }

        public void Init(int slideID)
        {
            m_TargetSlideID = slideID;
            m_Text.text = slideID.ToString();

            // Each Init adds another listener. The lambda reads m_TargetSlideID at click time, so
            // it uses the latest ID.
            m_Button?.onClick.AddListener(() => { Singleton<PresentationControlsBehaviour>.Instance.GoToSlideAsync(m_TargetSlideID); });
        }
    }
}
