/*
 * Flips the visibility of the assigned Text each time the Button on the same GameObject is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.AR.Testing
{
    public class ToggleText : MonoBehaviour
    {
        public Text TxtToToggle;

        // Start is called before the first frame update
        private void Start()
        {
            gameObject.GetComponent<Button>().onClick.AddListener(() => ToggleObject());
        }

        public void ToggleObject()
        {
            TxtToToggle.enabled = !TxtToToggle.enabled;
        }
    }
}
