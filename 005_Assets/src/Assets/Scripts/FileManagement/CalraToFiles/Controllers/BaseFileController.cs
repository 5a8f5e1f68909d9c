/*
 * Base controller over a file model. It wires the thumbnail's download check, copies shared fields
 * from a newer model and writes the file state. Model must be set before any member is called.
 */
using System.Collections.Generic;
using System.IO;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;

namespace CalraTo.FileManagement.CalraToFiles.Controllers
{
    public abstract class BaseFileController
    {
        protected ICalraToFileManager m_CalraToFileManager;

        public BaseFileModel Model { get; set; }

        public BaseFileController(ICalraToFileManager calraToFileManager)
        {
            m_CalraToFileManager = calraToFileManager;
        }

        public virtual void Initialize()
        {
            if (Model.Thumbnail != null)
            {
                // The lambda reads Model.Thumbnail.Path on each call, so later path changes are
                // seen.
                Model.Thumbnail.IsLatestVersionDownloaded = () => File.Exists(Model.Thumbnail.Path);
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await the load or observe its exceptions.
        /// </summary>
        public async void ThumbnailSynced()
        {
            await Model.Thumbnail.LoadThumbnailAsync();
        }

        public virtual void Update(BaseFileModel model, List<AssetBundleInfoModel> assetBundles)
        {
            Model.Name = model.Name;
            Model.Path = model.Path;
            Model.Settings = model.Settings;
        }

        public void SetFileState(FileStates state)
        {
            Model.FileState.Value = state;
        }
    }
}
