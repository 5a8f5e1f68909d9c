using UnityEngine;

namespace CalraTo.Utils
{
    /// <summary>
    /// Clase a asignar a un GameObject para que tenga la propiedad DontDestroyOnLoad.
    /// </summary>
    public class DontDestroyOnLoad : MonoBehaviour
    {
        /// <summary>
        /// Asigna a este objeto DontDestroyOnLoad.
        /// </summary>
        private void Start()
        {
            // Unity applies this only to root GameObjects.
            DontDestroyOnLoad(gameObject);
        }
    }
}
