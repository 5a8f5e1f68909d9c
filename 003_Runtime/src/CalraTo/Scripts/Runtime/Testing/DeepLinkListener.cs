/*
 * Declares a component with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace CalraTo.AR.Testing
{
    public class DeepLinkListener : MonoBehaviour
    {
    }
}
