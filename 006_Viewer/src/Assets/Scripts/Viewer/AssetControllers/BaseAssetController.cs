using System.Threading.Tasks;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.AssetControllers
{
    /// <summary>
    /// Base of the controllers loading a presentation's assets from its folder.
    /// </summary>
    public abstract class BaseAssetController : IAssetController
    {
        /// <summary>
        /// The folder the derived controller loads from. It is set once by the constructor.
        /// </summary>
        protected string m_PresentationPath;

        protected BaseAssetController(string presentationPath)
        {
            m_PresentationPath = presentationPath;
        }

        public abstract void Initialize(PPresentation presentation);

        public abstract Task LoadAssetsAsync();
    }
}
