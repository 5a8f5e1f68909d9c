using UnityEngine;
using UnityEngine.SceneManagement;

namespace CalraTo.XR.EventSystem
{
    /// <summary>
    /// Special functions performed from events thrown by buttons in UI.
    /// </summary>
    public class XrSpecialFunctionsHelper : MonoBehaviour
    {   
        public void LoadScene(int sceneIndex)
        {
            // The index is the scene's position in the build settings. A single-mode load unloads
            // the current scenes.
            SceneManager.LoadScene(sceneIndex);
        }

        public void ReloadScene()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public void QuitApplication()
        {
            // Ignored when running in the Editor.
            Application.Quit();
        }
    }
}
