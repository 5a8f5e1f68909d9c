/*
 * Drives the loading screen from PresentationManager events: it shows the UI when loading begins
 * and hides it when loading completes. Each progress event stores the value for its stage, and the
 * bar is redrawn from the combined Progress. Progress blends the stages using fixed weights and
 * the relative sizes of the presentation and the asset bundles, taken from ViewerData. Initialize
 * must run before any event fires, and OnDestroy removes the same handlers.
 */
using CalraTo.LocalizationManagement;
using CalraTo.Viewer.Presentation;
using System;
using UnityEngine;
using UnityEngine.UI;
using DependencyInjectionFramework;

namespace CalraTo.Viewer.Managers
{
    public class LoadingManager : MonoBehaviour
    {
        /// <summary>
        /// Atlas and slide-info progress each count for half of the presentation's own progress.
        /// </summary>
        private const float ATLAS_PROGRESS_WEIGHT = 0.5f;
        private const float SLIDES_INFO_PROGRESS_WEIGHT = 0.5f;
        /// <summary>
        /// Build-scheme progress counts for 10% of the total, and presentation plus asset-bundle
        /// loading for the other 90%, so a fully finished load sums to 1.
        /// </summary>
        private const float BUILD_SCHEME_PROGRESS_WEIGHT = 0.1f;
        private const float PRESENTATION_LOAD_WEIGHT = 0.9f;

        [SerializeField] private Image m_LoadingImage;
        [SerializeField] private Transform m_UI;

        [SerializeField] private Text m_LoadingText;
        private ILocalizationController m_LocalizationController { get; set; }
        private PresentationManager m_PresentationManager { get; set; }

        public float Progress
        {
            get
            {
                float presentationWeight = 0;
                float assetBundleWeight = 0;
                // If there are no asset bundles, all of the 90% goes to the presentation; if the
                // presentation size is zero, it all goes to the bundles. When both sizes are zero,
                // the first branch wins.
                if (ViewerData.AssetBundlesSize == 0)
                {
                    presentationWeight = 1;
                    assetBundleWeight = 0;
                }
                else if (ViewerData.PresentationSize == 0)
                {
                    presentationWeight = 0;
                    assetBundleWeight = 1;
                }
                else
                {
                    // Dividing both sizes by 1024 leaves their ratio unchanged. For example,
                    // bundles of 3072 and a presentation of 1024 give weights of 0.75 for the
                    // bundles and 0.25 for the presentation.
                    float assetBundlesSize = ((float)ViewerData.AssetBundlesSize / 1024);
                    float presentationSize = ((float)ViewerData.PresentationSize / 1024);
                    float totalSize = assetBundlesSize + presentationSize;
                    presentationWeight = presentationSize / totalSize;
                    assetBundleWeight = assetBundlesSize / totalSize;
                }

                float presentationProgress = m_AtlasProgress * ATLAS_PROGRESS_WEIGHT + m_SlidesInfoProgress * SLIDES_INFO_PROGRESS_WEIGHT;
                // Worked example: build scheme 1, atlas 1 and slides 0.5 give a presentation
                // progress of 0.75. With weights of 0.25 for the presentation and 0.75 for bundles
                // at 0.5, the result is 0.1 + (0.1875 + 0.375) * 0.9 = 0.60625. Clamp01 keeps the
                // result within 0..1.
                return Mathf.Clamp01(m_BuildSchemeProgress * BUILD_SCHEME_PROGRESS_WEIGHT + (presentationProgress * presentationWeight + m_AssetBundleProgress * assetBundleWeight) * PRESENTATION_LOAD_WEIGHT);
            }
        }

        /// <summary>
        /// Latest value reported for each stage, starting at 0.
        /// </summary>
        private float m_AtlasProgress { get; set; }
        private float m_BuildSchemeProgress { get; set; }
        private float m_SlidesInfoProgress { get; set; }
        private float m_AssetBundleProgress { get; set; }

        /// <summary>
        /// Uses the localized loading text when a localization controller is registered, and plain
        /// English otherwise.
        /// </summary>
        public void Initialize(PresentationManager presentationManager)
        {
            m_PresentationManager = presentationManager;
            m_PresentationManager.OnLoadingBegan += HandleOnLoadingBegan;
            m_PresentationManager.OnLoadingCompleted += HandleOnLoadingCompleted;
            m_PresentationManager.OnLoadingAssetProgressChanged += HandleOnLoadingAssetProgressChanged;
            m_PresentationManager.OnAssetInstacingStarted += HandleOnAssetInstacingStart;

            m_LocalizationController = DependencyInjectionService.GetService<ILocalizationController>();
            m_LoadingText.text = m_LocalizationController != null
                ? m_LocalizationController.GetLocalizationText("txt_viewer_loading")
                : "Loading...";
        }

        private void OnDestroy()
        {
            m_PresentationManager.OnLoadingBegan -= HandleOnLoadingBegan;
            m_PresentationManager.OnLoadingCompleted -= HandleOnLoadingCompleted;
            m_PresentationManager.OnLoadingAssetProgressChanged -= HandleOnLoadingAssetProgressChanged;
            m_PresentationManager.OnAssetInstacingStarted -= HandleOnAssetInstacingStart;
        }

        private void ShowLoadingScreen(bool show)
        {
            m_UI.gameObject.SetActive(show);
        }

        private void ShowProgress()
        {
            // Scaling by 0.99 keeps the bar just short of full even at Progress 1. The screen
            // closes on OnLoadingCompleted, not when the bar fills.
            m_LoadingImage.fillAmount = Progress * 0.99f;
        }

        private void HandleOnLoadingCompleted(object sender, EventArgs e)
        {
            ShowLoadingScreen(false);
        }

        private void HandleOnLoadingBegan(object sender, EventArgs e)
        {
            ShowLoadingScreen(true);
        }

        private void HandleOnLoadingAssetProgressChanged(object sender, ProgressEventArgs e)
        {
            // A progress type not listed here changes no field, but the bar is still redrawn.
            switch (e.Type)
            {
                case ProgressType.BUILD_SCHEME: m_BuildSchemeProgress = e.Progress; break;
                case ProgressType.ATLAS: m_AtlasProgress = e.Progress; break;
                case ProgressType.SLIDE_INFO: m_SlidesInfoProgress = e.Progress; break;
                case ProgressType.ASSET_BUNDLE: m_AssetBundleProgress = e.Progress; break;
            }
            ShowProgress();
        }

        private void HandleOnAssetInstacingStart(object sender, EventArgs e)
        {
            Debug.Log("Instancing assets");
            // Switches the label once loading reaches the instancing step, with the same fallback
            // as in Initialize.
            m_LoadingText.text = m_LocalizationController != null
                ? m_LocalizationController.GetLocalizationText("txt_viewer_processing")
                : "Processing...";
        }
    }
}
