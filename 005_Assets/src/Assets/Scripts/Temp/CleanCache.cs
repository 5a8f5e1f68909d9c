/*
 * Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace CalraTo.Assets.Scripts.Temp
{
    public class CleanCache : MonoBehaviour
    {
    }
}
