/*
 * Sets this RectTransform's width to its Text element's preferred width plus WidthAdjust, keeping
 * the current height, on Start and on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.AR.UI
{
    public class UITextScaler : MonoBehaviour
    {
        public Text Element;
        public float WidthAdjust;

        private void Start()
        {
            AdjustWidth();
        }

        private void OnEnable()
        {
            AdjustWidth();
        }

        private void AdjustWidth()
        {
            var width = Element.preferredWidth;
            var rect = transform.GetComponent<RectTransform>().rect;

            // For example, a preferred width of 120 and a WidthAdjust of 20 give a width of 140.
            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(width + WidthAdjust, rect.height);
        }
    }
}
