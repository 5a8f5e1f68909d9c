/*
 * Turns the attached button into a way to go up to the parent of the current folder, and tints its
 * background black or white to contrast with the parent's background image. On initialization it
 * caches the parent folder and subscribes to its background image when the parent has a
 * Background. An image that is already loaded is processed at once. Each image is reduced to an
 * average color: light images give a black tint and dark ones a white tint, with the existing
 * alpha kept.
 */
using DependecyInjectionFramework.Utils;
using DependencyInjectionFramework;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.FileManagement.CalraToFiles.Views
{
    public class UpToParentView : BaseInjectingMonoBehaviour
    {
        [SerializeField]
        private Image m_ImgBackground = null;

        private Button m_UpToParentButton;
        private CalraToFolderController m_ParentFolder;
        private ICurrentFolderController m_CurrentFolderController { get; set; }

        public override void InitializeDependencies()
        {
            base.InjectDependencies<ICurrentFolderController>();
            m_CurrentFolderController = base.Dependencies<ICurrentFolderController>();
        }

        public override void OnInitialized()
        {
            m_UpToParentButton = GetComponent<Button>();
            // Cached so OnDestroy unsubscribes from the same folder even if the current folder has
            // changed by then.
            m_ParentFolder = m_CurrentFolderController.CurrentFolder.Value.Model.Parent;
            // With no parent, or a parent without a Background, no subscription is made and the
            // tint is left as it is.
            if (m_CurrentFolderController.CurrentFolder.Value.Model.Parent?.FolderModel.Background != null)
            {
                m_CurrentFolderController.CurrentFolder.Value.Model.Parent.FolderModel.Background.Image.OnValueChanged += HandleBackgourdImageAsync;
                if (m_CurrentFolderController.CurrentFolder.Value.Model.Parent.FolderModel.Background.Image.Value != null)
                    HandleBackgourdImageAsync(null, m_CurrentFolderController.CurrentFolder.Value.Model.Parent.FolderModel.Background.Image.Value);
            }

            m_UpToParentButton.onClick.AddListener(() =>
            {
                // The parent is read from the current folder at click time, not from the cached
                // field.
                m_CurrentFolderController.SetCurrentFolder(m_CurrentFolderController.CurrentFolder.Value.Model.Parent);
            });
        }

        /// <summary>
        /// async void so it can serve as an event handler; the average color is computed off the
        /// calling path and the tint is applied after the await.
        /// </summary>
        private async void HandleBackgourdImageAsync(object sender, Texture2D image)
        {
            var averageColorTask = ColorUtils.GetAverageColorFromTextureAsync(image);
            var color = await averageColorTask;
            averageColorTask.Dispose();
            var isLight = ColorUtils.IsColorLight(color);
            ChangeBackgroundColor(isLight);
        }

        private void ChangeBackgroundColor(bool isBackgroundLight)
        {
            if (isBackgroundLight)
            {
                if (m_ImgBackground != null)
                    m_ImgBackground.color = new Color(0f, 0f, 0f, m_ImgBackground.color.a);
            }
            else
            {
                if (m_ImgBackground != null)
                    m_ImgBackground.color = new Color(1f, 1f, 1f, m_ImgBackground.color.a);
            }
        }
        /// <summary>
        /// The unsubscribe uses the same null check as the subscribe, so it is skipped exactly when
        /// no subscription was made.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_ParentFolder?.FolderModel.Background != null)
            {
                m_ParentFolder.FolderModel.Background.Image.OnValueChanged -= HandleBackgourdImageAsync;
            }
        }
    }
}
