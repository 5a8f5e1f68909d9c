/*
 * Calls Resources.UnloadUnusedAssets whenever Unity reports low memory; the subscription is made
 * in Start.
 */
using System.Collections;
using UnityEngine;

namespace CalraTo.Viewer.Utils
{
    /// <summary>
    /// Classe que resetea la memoria automaticamente en problemas de Low memory
    /// </summary>
    public class LowMemoryTrigger : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        GameObject m_MemoryWarning;
        #endregion


        void Start()
        {
            Application.lowMemory += OnLowMemory;
        }

        void OnLowMemory()
        {
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Shows m_MemoryWarning for three seconds and then hides it. It must be started with
        /// StartCoroutine.
        /// </summary>
        IEnumerator ShowWarning()
        {
            m_MemoryWarning.SetActive(true);
            yield return new WaitForSeconds(3);
            m_MemoryWarning.SetActive(false);

        }
    }
}
