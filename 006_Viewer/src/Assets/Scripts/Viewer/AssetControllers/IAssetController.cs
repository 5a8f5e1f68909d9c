/*
 * Takes a presentation through Initialize and loads its assets asynchronously.
 */
using System.Threading.Tasks;
using SuperPowerXML.Model;

namespace CalraTo.Viewer.AssetControllers
{
    public interface IAssetController
    {
        void Initialize(PPresentation presentation);
        Task LoadAssetsAsync();
    }
}
