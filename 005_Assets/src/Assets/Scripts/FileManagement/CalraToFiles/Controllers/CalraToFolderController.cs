/*
 * Keeps a folder's model in step with its children and its background. Initialize wires each
 * child's progress and state changes to recompute the folder's progress and re-raise its state,
 * and starts background loading, which runs again each time the background reports a download.
 * Update merges a fresh model into the existing one: children are matched by UniqueID, known ones
 * update recursively, new ones are wired and added, and ones missing from the fresh model are
 * removed. An on-demand folder pushes on-demand state onto every child.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using UnityEngine;

namespace CalraTo.FileManagement.CalraToFiles.Controllers
{
    public class CalraToFolderController : BaseFileController
    {
        public event Action OnBackgroundDownloaded;
        
        public CalraToFolderController(ICalraToFileManager calraToFileManager) : base(calraToFileManager)
        {
        }
        
        /// <summary>
        /// Cast with as, so this is null when Model is another model type.
        /// </summary>
        public CalraToFolderModel FolderModel => Model as CalraToFolderModel;
        
        public override void Initialize()
        {
            base.Initialize();
            if (FolderModel.Background != null)
            {
                // Passed as a delegate, so the background checks its file on each call rather than
                // once.
                FolderModel.Background.IsLatestVersionDownloaded = IsBackgroundDownloaded;
                // Each later download of the background triggers a reload; the direct call loads
                // the current version now.
                FolderModel.Background.OnDownloaded += FolderModel.Background.LoadBackgroundAsync;
                FolderModel.Background.LoadBackgroundAsync();
            }

            if (FolderModel.Children == null)
            {
                FolderModel.Children = new List<BaseFileController>();
            }

            foreach (var controller in FolderModel.Children)
            {
                controller.Model.DownloadProgress.OnValueChanged += (s, e) =>
                {
                    FolderModel.CalculateDownloadProgress();
                };
                
                controller.Model.FileState.OnValueChanged += (s, e) =>
                {
                    FolderModel.FileState.Throw();
                };
            }
        }

        public override void Update(BaseFileModel model, List<AssetBundleInfoModel> assetBundles)
        {
            base.Update(model, assetBundles);
            
            // The incoming model's children are the new set of truth for this folder.
            var folderModel = model as CalraToFolderModel;
            UpdateBackground(folderModel.Background);
            foreach (var child in folderModel.Children)
            {
                // Children are matched by UniqueID; a match updates in place with the full bundle
                // list.
                var matchingChild = FolderModel.Children.FirstOrDefault(x => x.Model.UniqueID == child.Model.UniqueID);
                if (matchingChild != null)
                {
                    matchingChild.Update(child.Model, assetBundles);
                    continue;
                }
                
                Debug.Log($"[{nameof(CalraToFolderController)}]: Adding file {child.Model.Name} into {Model.Name}");
                
                // The incoming controller itself is adopted into this folder, with this controller
                // set as its parent.
                child.Model.Parent = this;
                child.Model.DownloadProgress.OnValueChanged += (s, e) =>
                {
                    FolderModel.CalculateDownloadProgress();
                };
                
                child.Model.FileState.OnValueChanged += (s, e) =>
                {
                    FolderModel.FileState.Throw();
                };
                
                if (child.Model.FileType == Enums.FileTypes.File)
                {
                    var file = child as CalraToFileController;
                    // Gives a new file only the bundles whose IdContentMetadata equals its model's
                    // Id.
                    file.FileModel.AssetBundles.Value = assetBundles.Where(x => x.IdContentMetadata == file.FileModel.Id).ToList();
                    FolderModel.Children.Add(file);
                }
                else
                {
                    FolderModel.Children.Add(child);
                }
            }
            
            //Removing old files
            foreach (var file in FolderModel.Children.ToList())
            {
                // The list was copied with ToList so Remove does not break the loop; a child stays
                // only if the incoming model has one with the same UniqueID.
                var matchingChild = folderModel.Children.FirstOrDefault(z => z.Model.UniqueID == file.Model.UniqueID);
                if (matchingChild == null)
                {
                    FolderModel.Children.Remove(file);
                    Debug.Log($"[{nameof(CalraToFolderController)}]: Removing file {file.Model.Name} from {Model.Name}");
                }
            }
            
            // Only a true OnDemand is pushed down; a false value leaves the children's flags as
            // they are.
            if (Model.OnDemand)
            {
                foreach (var child in FolderModel.Children)
                {
                    child.Model.OnDemand = Model.OnDemand;
                    child.SetFileState(Enums.FileStates.ON_DEMAND);
                }
            }
        }

        private void UpdateBackground(BackgroundModel background)
        {
            // The incoming background is adopted only when none exists; a null incoming background
            // leaves the current one.
            if (FolderModel.Background == null && background != null)
            {
                FolderModel.Background = background;
            }

            // On a checksum change only Checksum and Path are copied, keeping the same
            // BackgroundModel and its OnDownloaded subscription.
            if (FolderModel.Background != null && background != null && FolderModel.Background.Checksum != background.Checksum)
            {
                FolderModel.Background.Checksum = background.Checksum;
                FolderModel.Background.Path = background.Path;
            }
        }

        private bool IsBackgroundDownloaded()
        {
            // An empty or null path counts as downloaded; otherwise the file must exist at the
            // path, and no background gives false.
            if (FolderModel.Background != null && string.IsNullOrEmpty(FolderModel.Background.Path))
            {
                return true;
            }
            return FolderModel.Background != null && File.Exists(FolderModel.Background.Path);
        }

        public void BackgroundDownloaded()
        {
            // Raises this controller's event before notifying the background model.
            OnBackgroundDownloaded?.Invoke();
            FolderModel.Background.BackgroundDownloaded();
        }
    }
}
