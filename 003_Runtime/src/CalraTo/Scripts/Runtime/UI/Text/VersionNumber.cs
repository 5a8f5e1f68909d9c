/*
 * Shows "CalraTo AR - " followed by Application.version in this object's Text on start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.AR.UI
{
    public class VersionNumber : MonoBehaviour
    {
        private void Start()
        {
            gameObject.GetComponent<Text>().text = "CalraTo AR - " + Application.version;
        }
    }
}
