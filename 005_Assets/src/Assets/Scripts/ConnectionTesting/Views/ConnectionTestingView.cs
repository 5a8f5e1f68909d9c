/*
 * Shows the connection failure state: ShowErrorConnection hides the checking indicator and shows
 * the failure object, both GameObjects assigned in the Inspector. It injects no dependencies.
 */
using DependencyInjectionFramework;
using UnityEngine;

namespace CalraTo.ConnectionTesting.Views
{
    public class ConnectionTestingView : BaseInjectingMonoBehaviour
    {
        [SerializeField] private GameObject m_ConnectionCheckingObject;
        [SerializeField] private GameObject m_ConnectionFailedObject;

        public override void InitializeDependencies()
        {
        }

        public void ShowErrorConnection()
        {
            m_ConnectionCheckingObject.SetActive(false);
            m_ConnectionFailedObject.SetActive(true);
        }
    }
}
