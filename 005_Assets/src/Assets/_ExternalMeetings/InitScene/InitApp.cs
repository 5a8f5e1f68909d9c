/*
 * On startup, asks the version controller to reset if the saved version isn't compatible with
 * LAST_COMPATIBLE_APP_VERSION, then to save the app version, and then loads scene index 1. Each
 * await completes before the next step starts.
 */
using CalraTo.App.Controllers;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InitApp : MonoBehaviour
{
    private const string LAST_COMPATIBLE_APP_VERSION = "2.1.31";

    private async void Start()
    {
        var appVersionController = new AppVersionController();
        await appVersionController.ResetIfLastSavedVersionIsNotCompatibleAsync(LAST_COMPATIBLE_APP_VERSION);
        await appVersionController.SaveAppVersionAsync();
        SceneManager.LoadScene(1);
    }
}
