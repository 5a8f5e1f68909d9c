/*
 * Holds a folder background's path, checksum and color, and loads its texture into the observable
 * Image that views subscribe to. Dependencies must be injected before loading, because the texture
 * is read through the injected file manager. OnDownloaded is raised only when something calls
 * BackgroundDownloaded.
 */
using DependecyInjectionFramework.Utils;
using DependencyInjectionFramework;
using CalraTo.Utils;
using UnityEngine;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using System;

namespace CalraTo.FileManagement.CalraToFiles.Models
{
    public class BackgroundModel : BaseInjectingObject, ISyncRequestable
    {
        public event Action OnDownloaded;

        public ObservableProperty<Texture2D> Image { get; set; } = new ObservableProperty<Texture2D>();
        public string Path { get; set; }
        public string Checksum { get; set; }
        public Color32 Color { get; set; }

        private IFileManager m_FileManager { get; set; }

        public bool IsRequestingSynchronization
        {
            get
            {
                // A missing callback yields false here, so a background without a version check
                // never asks for synchronization.
                return this.IsLatestVersionDownloaded?.Invoke() == false;
            }
        }

        public Func<bool> IsLatestVersionDownloaded { get; set; }

        public override void InitializeDependencies()
        {
            base.InjectDependencies<IFileManager>();
            m_FileManager = base.Dependencies<IFileManager>();
        }

        /// <summary>
        /// async void, so callers cannot await it. It returns without loading when Path is empty or
        /// the latest version is not confirmed, and in that case Image keeps its previous value.
        /// </summary>
        public async void LoadBackgroundAsync()
        {
            if (string.IsNullOrEmpty(Path))
                return;

            if (IsLatestVersionDownloaded?.Invoke() == true)
            {
                Debug.Log("Loading background: " + Path);
                Image.Value = await m_FileManager.LoadTexture2DAsync(Path);
            }
        }

        public void BackgroundDownloaded()
        {
            OnDownloaded?.Invoke();
        }
    }
}
