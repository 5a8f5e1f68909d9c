/*
 * Opens a file with the operating system's associated application through shell execute. It
 * returns the result of Process.Start, or false after logging when starting throws. The app
 * singleton is captured at dependency time, and Initialize does nothing.
 */
using DependencyInjectionFramework;
using CalraTo.App;
using CalraTo.Utils;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Utils
{
    public class CalraToPlugin : BaseInjectingObject, ICalraToPlugin
    {

        private CalraToApp m_CalratoApp;
        public override void InitializeDependencies()
        {
            m_CalratoApp = CalraToApp.Instance;
        }

        public override void OnInitialized()
        {
            Initialize();
        }


        void Initialize()
        {

        }

        public async Task<bool> OpenFile(string filePath)
        {
            Process customAppProc = new Process();
            customAppProc.StartInfo = new ProcessStartInfo { FileName = filePath, UseShellExecute = true };
            try
            {
                // Process.Start can return false without throwing when no new process is started.
                // The method has no await, so it runs synchronously despite the Task return type.
                return customAppProc.Start();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("[OpenAnotherApp]: Cannot open app ({0}).", e.Message);
                
                return false;
            }
        }
    }
}
