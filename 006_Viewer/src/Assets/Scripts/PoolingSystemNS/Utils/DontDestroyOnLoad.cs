/*
 * Marks its game object to persist across scene loads once Start runs.
 */
using UnityEngine;

namespace CalraTo.PoolingSystemNS.Utils
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Start()
        {
            GameObject.DontDestroyOnLoad(this.gameObject);
        }
    }
}
