/*
 * Windows launcher that starts a process with FileName set to Path and logs the exception message
 * if Start throws. The started process is not waited on or tracked.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace CalraTo.CrossPlatformUtils
{
    public class Windows_OpenAnotherApp: Base_OpenAnotherApp
    {

        public Windows_OpenAnotherApp(string path, string storePath = "") : base(path, storePath) {}

        public override void OpenAnotherApp()
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = Path
            };

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogErrorFormat("[OpenAnotherApp]: Cannot open app ({0}).", ex.Message);
            }
        }
    }
}
