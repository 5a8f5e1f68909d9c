/*
 * Tracks the local download state of one presentation file. The presentation archive is unpacked
 * into a folder named from the version and quality. Each asset bundle carries a check that
 * compares the local bundle version with the latest one. The download callbacks move FileState
 * through DOWNLOADING and COVERTING to COMPLETED or IN_QUEUE, while Initialize and asset-bundle
 * changes recompute ON_DEMAND, COMPLETED or INIT.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraTo.AssetBundles;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.XR;

namespace CalraTo.FileManagement.CalraToFiles.Controllers
{
    public class CalraToFileController : BaseFileController
    {
        public CalraToFileController(ICalraToFileManager calraToFileManager) : base(calraToFileManager)
        {
        }

        public CalraToFileModel FileModel => Model as CalraToFileModel;

        private XRAssetController m_XRAssetController;
        /// <summary>
        /// Created on first access and kept for the controller's lifetime.
        /// </summary>
        public XRAssetController XRAssetController => m_XRAssetController ?? (m_XRAssetController = new XRAssetController(this));

        public bool IsRequestingSynchronization => !Model.OnDemand && !IsLatestVersionDownloaded();

        private string AivFolder => Path.Combine(FileModel.Path, GetAivName());

        public override void Initialize()
        {
            base.Initialize();
            // Removing before adding keeps a repeated Initialize from subscribing the handler
            // twice. The direct call then applies the current list.
            FileModel.AssetBundles.OnValueChanged -= HandleAssetBundlesChanged;
            FileModel.AssetBundles.OnValueChanged += HandleAssetBundlesChanged;
            HandleAssetBundlesChanged(this, FileModel.AssetBundles.Value);
        }

        private void HandleAssetBundlesChanged(object sender, List<AssetBundleInfoModel> assetBundles)
        {
            foreach (var asset in assetBundles ?? Enumerable.Empty<AssetBundleInfoModel>())
            {
                asset.IsLatestVersionDownloaded = () => AssetBundleManager.GetLocalAssetBundleFileVersion(m_CalraToFileManager.PathManager.AssetBundlesPath, asset.AssetUrl, m_CalraToFileManager.CmMode) >= asset.LatestVersion;
            }
            // ON_DEMAND takes precedence, so an on-demand file is never marked COMPLETED here.
            SetFileState(Model.OnDemand ? FileStates.ON_DEMAND : IsCompleted() ? FileStates.COMPLETED : FileStates.INIT);
        }

        private bool IsCompleted()
        {
            // A null bundle list counts as having no bundle left to sync.
            return IsLatestVersionDownloaded() && !(FileModel.AssetBundles.Value?.Any(x => x.IsRequestingSynchronization) ?? false);
        }

        public override void Update(BaseFileModel model, List<AssetBundleInfoModel> assetBundles)
        {
            base.Update(model, assetBundles);
            var fileModel = model as CalraToFileModel;
            FileModel.Version = fileModel.Version;
            FileModel.Conversions = fileModel.Conversions;
            FileModel.LastModified = fileModel.LastModified;
            // Keeps only bundles whose IdContentMetadata matches this file's Id. A null list
            // leaves the current bundles in place.
            FileModel.AssetBundles.Value = assetBundles?.Where(x => x.IdContentMetadata == FileModel.Id).ToList() ?? FileModel.AssetBundles.Value;
        }

        public string GetAivName(bool preferredQuality = true)
        {
            // Example: Version 7 with a PreferredQuality value of 2 gives "7_2"; with
            // preferredQuality false it gives "7_0".
            return string.Format("{0}_{1}", FileModel.Version, preferredQuality ? (int)FileModel.PreferredQuality : 0);
        }

        public bool IsLatestVersionDownloaded()
        {
            // True only when the folder exists, the .aiv archive has been removed after
            // extraction, and something remains in the folder. A folder that still holds the
            // archive counts as not downloaded.
            return Directory.Exists(AivFolder) && !File.Exists(Path.Combine(AivFolder, GetAivName() + ".aiv")) && Directory.EnumerateFileSystemEntries(AivFolder).Any();
        }

        public string GetPathToActualFile()
        {
            return Path.Combine(AivFolder, FileModel.Name);
        }

        public void PresentationFileDownloadStarted()
        {
            SetFileState(FileStates.DOWNLOADING);
        }

        public void PresentationDownloadProgressChanged(long bytes)
        {
            Model.DownloadedSize = bytes;
        }

        public async void PresentationFileDownloadedAsync()
        {
            var aiv = Path.Combine(AivFolder, GetAivName() + ".aiv");
            SetFileState(FileStates.COVERTING);
            // The archive is deleted only when extraction reports success; either way the state is
            // recomputed afterwards.
            if (await m_CalraToFileManager.FileManager.ExtractZipFileAsync(aiv, null, AivFolder))
            {
                await m_CalraToFileManager.FileManager.DeleteFileAsync(aiv);
            }
            SetFileState(IsCompleted() ? FileStates.COMPLETED : FileStates.IN_QUEUE);
        }

        public void AssetBundleFileDownloadStarted()
        {
            SetFileState(FileStates.DOWNLOADING);
        }

        public void AssetBundleFileDownloaded()
        {
            // Otherwise the state is left as it was.
            if (IsCompleted())
            {
                SetFileState(FileStates.COMPLETED);
            }
        }
    }
}
