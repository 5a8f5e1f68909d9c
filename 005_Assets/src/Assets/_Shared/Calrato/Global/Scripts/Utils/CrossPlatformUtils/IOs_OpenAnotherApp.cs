/*
 * iOS launcher that opens Path as a URL scheme and falls back to the App Store page for StorePath
 * when the attempt throws or the elapsed-time check flags it.
 */
using System;
using UnityEngine;

namespace CalraTo.CrossPlatformUtils
{
    public class IOs_OpenAnotherApp: Base_OpenAnotherApp
    {
        public IOs_OpenAnotherApp(string path, string storePath) : base(path, storePath) {}

        public override void OpenAnotherApp()
        {
            bool exceptionOccured = false;
            string url = Path;
            var previousTime = Time.timeSinceLevelLoad;

            try
            {
                Application.OpenURL(url + "://");

                var elapsedTime = Time.timeSinceLevelLoad - previousTime;

                //no exception occured, but the app not open...
                if (elapsedTime <= 2)
                {
                    exceptionOccured = true;
                }
            }
            catch (Exception)
            {
                exceptionOccured = true;
            }

            if (exceptionOccured)
            {
                // StorePath is appended unchanged to the App Store URL path.
                Application.OpenURL("https://apps.apple.com/us/app/" + StorePath);
            }
        }
    }
}
