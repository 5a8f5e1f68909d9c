/*
 * Holds a thumbnail's version, name and path, and loads its texture into the observable Image
 * through the injected file manager, so dependencies must be injected before loading. Only this
 * class can replace Image.
 */
using DependecyInjectionFramework.Utils;
using DependencyInjectionFramework;
using CalraTo.Utils;
using System.Threading.Tasks;
using UnityEngine;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using System;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class ThumbnailModel : BaseInjectingObject, ISyncRequestable
    {
        public ObservableProperty<Texture2D> Image { get; private set; } = new ObservableProperty<Texture2D>();
        public int Version { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        private IFileManager m_FileManager { get; set; }

        public bool IsRequestingSynchronization
        {
            get
            {
                return IsLatestVersionDownloaded?.Invoke() == false;
            }
        }

        public Func<bool> IsLatestVersionDownloaded { get; set; }

        public override void InitializeDependencies()
        {
            base.InjectDependencies<IFileManager>();
            m_FileManager = base.Dependencies<IFileManager>();
        }
        public async Task LoadThumbnailAsync()
        {
            // Loads nothing when the callback is missing or reports false. Unlike the background
            // loader, it returns a Task that callers can await.
            if (this.IsLatestVersionDownloaded?.Invoke() == true)
            {
                Image.Value = await m_FileManager.LoadTexture2DAsync(Path);
            }
        }
    }
}
