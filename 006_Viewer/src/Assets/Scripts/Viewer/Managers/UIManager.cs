/*
 * Drives the viewer UI through the PresentationControlsBehaviour singleton. Buttons and arrow keys
 * step through the slides, and Escape or the close button leaves the viewer; coming back from the
 * background after the configured minutes also leaves it. Navigation and keys wait for the
 * presentation manager's loading-completed event, and a leaving flag stops input and makes leaving
 * happen once. Leaving goes through the kiosk PIN when a kiosk controller exists, then passes the
 * furthest slide and the timings from the statistics handler to the application manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Views;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Managers
{
    /// <summary>
    /// The viewer's UI: the slide thumbnails, the arrows and keys moving between slides, and the way out
    /// (the close button, the kiosk PIN, the meeting closed when the app comes back after AutoCloseMeetingMinutes away).
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        [SerializeField] private SlideThumbnailsView m_ThumbnailsView;
        [SerializeField] private Button m_ThumbnailsButton;
        [SerializeField] private Button m_NextButton;
        [SerializeField] private Button m_PreviousButton;
        [SerializeField] private Button m_CloseButton;

        /// <summary>
        /// Set when the app is paused, then read and cleared when it resumes.
        /// </summary>
        private DateTimeOffset? m_PausedTime;
        /// <summary>
        /// Stays false until OnLoadingCompleted fires; until then buttons, keys and the auto-close
        /// do nothing.
        /// </summary>
        private bool m_IsLoaded;
        /// <summary>
        /// Set once leaving starts; it blocks key input and any second exit.
        /// </summary>
        private bool m_IsLeaving;

        private PresentationControlsBehaviour m_Controls => Singleton<PresentationControlsBehaviour>.Instance;

        private void Awake()
        {
            // Listeners are added regardless of loading state; the handlers check m_IsLoaded
            // themselves.
            m_ThumbnailsButton.onClick.AddListener(ToggleThumbnails);
            m_NextButton.onClick.AddListener(GoToNextSlide);
            m_PreviousButton.onClick.AddListener(GoToPreviousSlide);
            m_CloseButton.onClick.AddListener(Close);
        }

        private void Start()
        {
            // If no presentation manager exists here, nothing is subscribed and m_IsLoaded stays
            // false, so navigation stays off.
            var presentationManager = m_Controls.PresentationManager;
            if (presentationManager != null)
            {
                presentationManager.OnLoadingCompleted += HandleOnLoadingCompleted;
                presentationManager.OnUIArrowsEnabled += HandleOnUIArrowsEnabled;
            }
        }

        private void OnDestroy()
        {
            // IsCreated is checked first so the singleton is read only while it exists.
            var presentationManager = Singleton<PresentationControlsBehaviour>.IsCreated ? m_Controls.PresentationManager : null;
            if (presentationManager != null)
            {
                presentationManager.OnLoadingCompleted -= HandleOnLoadingCompleted;
                presentationManager.OnUIArrowsEnabled -= HandleOnUIArrowsEnabled;
            }
        }

        private void Update()
        {
            if (!m_IsLoaded || m_IsLeaving)
            {
                return;
            }

            // Only one key action runs per frame: right and down go forward, left and up go back.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                GoToNextSlide();
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                GoToPreviousSlide();
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// Back after AutoCloseMeetingMinutes in the background, the viewer is left and its meeting ends when the app was left.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                m_PausedTime = DateTimeOffset.Now;
                return;
            }

            // Example: paused at 10:00 with 15 minutes, resumed at 10:20; 10:15 is earlier than
            // 10:20, so the viewer exits with the pause time as its end time. Resumed at 10:10,
            // nothing happens. Zero or negative minutes, kiosk mode, or an unloaded presentation
            // never exit.
            var autoCloseMinutes = ViewerData.AutoCloseMeetingMinutes;
            var kioskMode = m_Controls.PresentationManager?.KioskModeController?.KioskModeEnabled ?? false;
            if (m_IsLoaded && m_PausedTime.HasValue && autoCloseMinutes > 0 && !kioskMode && m_PausedTime.Value.AddMinutes(autoCloseMinutes) < DateTimeOffset.Now)
            {
                ExitViewer(m_PausedTime.Value.ToString());
            }

            // Cleared on every resume so a later resume without a pause does not reuse an old
            // time.
            m_PausedTime = null;
        }

        /// <summary>
        /// One thumbnail a slide, showing its image from the thumbnails atlas; a thumbnail goes to its slide.
        /// </summary>
        public async Task CreateThumbnailsAsync()
        {
            // Thumbnails are created in slide-number order, each from the view's prefab under its
            // parent and told its slide number.
            var slideManager = m_Controls.SlideManager;
            var assetController = m_Controls.PresentationManager.AssetController2D;

            foreach (var slide in slideManager.Presentation.Slides.OrderBy(x => x.SlideNumber))
            {
                var thumbnail = Instantiate(m_ThumbnailsView.ThumbnailPrefab, m_ThumbnailsView.ThumbnailsParent);
                thumbnail.name = "Thumbnail" + slide.SlideNumber;
                thumbnail.SetActive(true);
                thumbnail.GetComponent<SlideThumbnailView>()?.Init(slide.SlideNumber);

                var image = thumbnail.GetComponent<RawImage>();
                // Slides with no thumbnail name, or whose name has no atlas entry, keep the
                // prefab's own image.
                var atlasInfo = string.IsNullOrEmpty(slide.ThumbnailName) ? null : assetController.GetThumbnailForImage(slide.ThumbnailName);
                if (image != null && atlasInfo != null)
                {
                    image.material = atlasInfo.Atlas.Material;
                    image.texture = atlasInfo.Atlas.Texture;
                    // The UV rect picks the slide's region from the atlas texture. The slide
                    // manager computes it from the atlas entry, the texture's pixel size and the
                    // atlas size.
                    image.uvRect = slideManager.ComputeUVs(atlasInfo.Info, new Vector2(atlasInfo.Atlas.Texture.width, atlasInfo.Atlas.Texture.height), atlasInfo.Atlas.Size);
                }

                // Yields between thumbnails so a long presentation does not build them all in one
                // step.
                await Task.Yield();
            }

            // Init and Hide run once all thumbnails exist, so the strip starts hidden until
            // toggled.
            m_ThumbnailsView.Init();
            m_ThumbnailsView.Hide();
        }

        private void ToggleThumbnails()
        {
            if (m_ThumbnailsView.IsShowed)
            {
                m_ThumbnailsView.Hide();
            }
            else
            {
                m_ThumbnailsView.Show();
            }
        }

        private void GoToNextSlide()
        {
            if (m_IsLoaded)
            {
                m_Controls.GoToNextSlideAsync();
            }
        }

        private void GoToPreviousSlide()
        {
            if (m_IsLoaded)
            {
                m_Controls.GoToPreviousSlideAsync();
            }
        }

        /// <summary>
        /// The way out: in kiosk mode only after the PIN.
        /// </summary>
        public void Close()
        {
            // Without a kiosk controller, leaving is immediate. With one, the exit runs at once
            // when kiosk mode is off, or after a correct PIN; no error callback is given, so a
            // wrong PIN only shows the dialog's error.
            var kioskModeController = m_Controls.PresentationManager?.KioskModeController;
            if (kioskModeController != null)
            {
                kioskModeController.ValidateKioskMode(() => ExitViewer(null), null);
            }
            else
            {
                ExitViewer(null);
            }
        }

        private void ExitViewer(string forcedEndTime)
        {
            // Both a user close and the auto-close can reach this; only the first one exits.
            if (m_IsLeaving)
            {
                return;
            }

            m_IsLeaving = true;
            var slideManager = m_Controls.SlideManager;
            var statistics = slideManager.PresentationStatisticsHandler;
            // Uses the furthest slide visited, or the current slide if no slide has been recorded
            // as shown.
            var furtherMostVisitedSlide = statistics.FurtherMostVisitedSlide != null ? statistics.FurtherMostVisitedSlide.ID : slideManager.ActualSlideID;
            // The end time is null for a user close and the pause time text for an automatic
            // close.
            CalraToApplicationManager.ExitViewer(furtherMostVisitedSlide, statistics.CurrentSlideDuration, statistics.PresentationDuration, forcedEndTime);
        }

        private void HandleOnLoadingCompleted(object sender, EventArgs e)
        {
            m_IsLoaded = true;
        }

        private void HandleOnUIArrowsEnabled(object sender, bool enabled)
        {
            // Both arrows are shown or hidden together.
            m_NextButton.gameObject.SetActive(enabled);
            m_PreviousButton.gameObject.SetActive(enabled);
        }
    }
}
