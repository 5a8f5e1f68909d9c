/*
 * A PresentationBehaviour whose presentation and asset bundle paths come from two serialized
 * inspector strings rather than being computed.
 */
using UnityEngine;
using Newtonsoft.Json;
using CalraTo.Viewer.Presentation;
using Newtonsoft.Json.Linq;
using CalraTo.Utils;
using System.Threading.Tasks;
using CalraTo.Viewer.AssetBundles;

namespace CalraTo.Viewer.Presentation
{
    public class TemporaryPresentationBehaviour : PresentationBehaviour
    {
        [SerializeField]
        private string m_Path;

        [SerializeField]
        private string m_AssetsPath;

        protected override async void Start()
        {
            base.Start();
        }

        private async Task HandleAndroidPresentationAsync()
        {
        }

        /// <summary>
        /// Copies the inspector values into the base class's path fields. m_Path feeds the
        /// presentation path and m_AssetsPath feeds the asset bundle path.
        /// </summary>
        protected override void InitPaths()
        {
            m_PresentationPath = m_Path;
            m_AssetBundlesPath = m_AssetsPath;
        }
    }
}
