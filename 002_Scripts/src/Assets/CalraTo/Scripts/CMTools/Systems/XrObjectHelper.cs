using UnityEngine;

namespace CalraTo.XR.EventSystem
{

    /// <summary>
    /// Component for changing state of gameobject, for buttons which could trigger active state of other objects.
    /// The component is not looking for the correct button state that is the component function for.
    /// To ensure the button triggers the intenified function its better to restict opportunity to click on wrong state with tag "Waiting", described in XrAnimatorHelper component description.
    /// </summary>
    public class XrObjectHelper : MonoBehaviour
    {
        public void ToggleActive()
        {
            // Uses activeSelf, so the object's own flag flips even while a parent keeps it hidden.
            gameObject.SetActive(!gameObject.activeSelf);
        }
    }
}
