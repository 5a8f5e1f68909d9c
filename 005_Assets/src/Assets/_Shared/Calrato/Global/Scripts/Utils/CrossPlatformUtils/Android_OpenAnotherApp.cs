using System;
using UnityEngine;

namespace CalraTo.CrossPlatformUtils
{
    public class Android_OpenAnotherApp: Base_OpenAnotherApp
    {
        /// <summary>
        /// An empty storePath makes the base fall back to path, so the store page targets the same
        /// package.
        /// </summary>
        public Android_OpenAnotherApp(string path, string storePath = "") : base(path, storePath) {}

        public override void OpenAnotherApp()
        {
            bool exceptionOccured = false;
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject intent = null;

            try
            {
                intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", Path);
                // A null intent means the package can't be launched, and it is handled the same as
                // an exception.
                exceptionOccured = (intent == null);

            }
            catch (Exception)
            {
                exceptionOccured = true;
            }

            if (exceptionOccured)
            {
                string url = string.Format ("market://details?id={0}", StorePath);
                Debug.LogError("Opening URL: " + url);
                Application.OpenURL(url);
            }
            else
            {
                currentActivity.Call("startActivity", intent);
            }

            unity.Dispose();
            currentActivity.Dispose();
            packageManager.Dispose();
            // intent may still be null on the store branch, hence the conditional dispose.
            intent?.Dispose();
        }
    }
}
