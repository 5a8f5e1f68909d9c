/*
 * Quits through the app singleton when one exists; otherwise does nothing.
 */
using CalraTo.App;
using UnityEngine;

namespace CalraTo.Behaviours
{
    public class ExitApplicationBehaviour : MonoBehaviour
    {
        public void ExitApplication()
        {
            if (CalraToApp.IsCreated)
            {
                CalraToApp.Instance.ExitApplication();
            }
        }
    }
}
