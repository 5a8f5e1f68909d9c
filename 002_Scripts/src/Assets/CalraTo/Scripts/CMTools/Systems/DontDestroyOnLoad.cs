using UnityEngine;

namespace CalraTo.XR.EventSystem
{
    /// <summary>
    /// Component represents the DontDonDestroyOnLoad type of MonoBahavior.
    /// When GameObject has attached this component this component keeps this gameobject from destroying after change of scene but this component only.
    /// </summary>
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Start()
        {
            // Called in Start rather than Awake, so the object is marked only once its first Start
            // has run.
            DontDestroyOnLoad(gameObject);
        }
    }
}
