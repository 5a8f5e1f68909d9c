/*
 * Scene singleton that launches another application on the current platform. Awake builds one
 * platform launcher from Application.platform, passing that platform's inspector path, plus the
 * store path on iOS. OpenApp delegates to that launcher. Android, iPhone, Windows player and
 * Windows editor are handled; on any other platform there is no launcher, and OpenApp only logs an
 * error. The launcher copies the paths when it is built, so changing the path properties later has
 * no effect until CreateComponent runs again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.CrossPlatformUtils
{
    public class OpenAnotherApp : Singleton<OpenAnotherApp>
    {
        [SerializeField] private string m_WindowsAppPath;
        [SerializeField] private string m_AndroidAppPath;
        [SerializeField] private string m_IosAppPath;
        /// <summary>
        /// Only the iOS launcher receives it. Android and Windows get an empty store path and fall
        /// back to their app path.
        /// </summary>
        [TooltipAttribute("Required on iOS.")]
        [SerializeField] private string m_StorePath;

        public string WindowsAppPath { get => m_WindowsAppPath; set { m_WindowsAppPath = value; } }
        public string AndroidAppPath { get => m_AndroidAppPath; set { m_AndroidAppPath = value; } }
        public string IosAppPath { get => m_IosAppPath; set { m_IosAppPath = value; } }
        public string StorePath { get => m_StorePath; set { m_StorePath = value; } }

        #region PlatformImplementation

        private IOpenAnotherApp m_OpenAnotherApp { get; set; }

        public override void Awake()
        {
            // The singleton bookkeeping runs before the launcher is built.
            base.Awake();
            CreateComponent();
        }

        public void CreateComponent()
        {
            // Can be called again to rebuild the launcher from the current path values.
            m_OpenAnotherApp = CreatePlatformInstance();
        }

        public void OpenApp()
        {
            if (m_OpenAnotherApp != null)
            {
                // Reads the platform path fresh, so it can differ from the path the launcher
                // copied if the properties changed.
                Debug.LogFormat("[OpenAnotherApp]: Opening file {0}.", GetPlatformAppPath(), gameObject);
                m_OpenAnotherApp.OpenAnotherApp();
            }
            else
            {
                Debug.LogError("OpenAnotherApp: CONTROLLER IS EMPTY!!!");
            }
        }

        public IOpenAnotherApp CreatePlatformInstance()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    {
                        // An empty store path makes the base reuse the Android app path, so the
                        // market URL uses the package name.
                        return new Android_OpenAnotherApp(GetPlatformAppPath(), "");
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        return new IOs_OpenAnotherApp(GetPlatformAppPath(), m_StorePath);
                    }
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    {
                        return new Windows_OpenAnotherApp(GetPlatformAppPath(), "");
                    }
                default:
                    {
                        // A null launcher makes OpenApp log an error instead of launching.
                        return null;

                    }
            }
        }

        private string GetPlatformAppPath()
        {
            // Unlisted platforms get an empty string.
            string path = "";

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    {
                        path = m_AndroidAppPath;
                        break;
                    }
                case RuntimePlatform.IPhonePlayer:
                    {
                        path = m_IosAppPath;
                        break;
                    }
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    {
                        path = m_WindowsAppPath;
                        break;
                    }
            }
            return path;
        }
        #endregion
    }
}
