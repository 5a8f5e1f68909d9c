/*
 * Component whose only method, Start, is empty, so attaching it performs no action.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Utils
{
    public class DisableOnIos : MonoBehaviour
    {
        void Start()
        {

        }
    }
}
