/*
 * Holds the app path and store path shared by the platform launchers. StorePath falls back to path
 * when the given one is null or empty.
 */
using UnityEngine;

namespace CalraTo.CrossPlatformUtils
{
    public class Base_OpenAnotherApp: IOpenAnotherApp
    {
        public string Path { get; protected set; }
        public string StorePath { get; protected set; }

        public Base_OpenAnotherApp(string path, string storePath)
        {
            Path = path;
            StorePath = string.IsNullOrEmpty(storePath) ? path : storePath;
        }

        /// <summary>
        /// A no-op unless a platform subclass overrides it.
        /// </summary>
        public virtual void OpenAnotherApp() { }
    }
}
