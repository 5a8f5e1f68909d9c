/*
 * Shows one file or folder entry in a Unity list or grid: its name, size, thumbnail, content-type
 * badge and download status. Button presses are passed on to the injected file manager.
 * InitializeDependencies resolves the services and Start wires the buttons. Init then binds the
 * view to a BaseFileController, draws its current state and subscribes to its state, progress,
 * thumbnail and parent-folder background change events, so each later change redraws only its own
 * part. OnDestroy removes the same subscriptions from the model.
 */
using Newtonsoft.Json;
using DependencyInjectionFramework;
using CalraTo.Http;
using CalraTo.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Enums;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocalizationManagement;

namespace CalraTo.FileManagement.CalraToFiles.Views
{
    public class CalraToFileView : BaseInjectingMonoBehaviour
    {
        /// <summary>
        /// Reads the label that Init fills with the model name, so before Init it returns whatever
        /// text the prefab holds.
        /// </summary>
        public string Title => m_TxtPresentationName.text;
        /// <summary>
        /// Set only in Init and null until then; OnDestroy checks for null, so a view destroyed
        /// before Init skips unsubscribing.
        /// </summary>
        public BaseFileController SourceFile { get; private set; }

        /// <summary>
        /// Tinted black or white by ChangeBackgroundColor depending on how bright the parent
        /// folder's background image is; its existing alpha is kept.
        /// </summary>
        [SerializeField] private Image m_ImgBackground = null;

        [SerializeField] private Text m_TxtPresentationName = null;

        [SerializeField] private Image m_ImgPresentationImage = null;
        /// <summary>
        /// Used both as the row icon for folders and as the thumbnail for folders that have no
        /// Thumbnail object.
        /// </summary>
        [SerializeField] private Sprite m_FolderSprite = null;

        // Types: 3D, AR, XR
        [SerializeField] private Image m_ImgPresentationType = null;
        /// <summary>
        /// Shown for presentations that have a 3D asset; the AR sprite goes with ContentType.AR and
        /// the XR sprite with ContentType.VR.
        /// </summary>
        [SerializeField] private Sprite m_Sprite3D = null;
        [SerializeField] private Sprite m_SpriteAR = null;
        [SerializeField] private Sprite m_SpriteXR = null;

        // Download state
        [SerializeField] private GameObject m_DownloadStatusObject = null;
        /// <summary>
        /// Its fill amount follows the model's DownloadProgress and is reset to 0 in the
        /// converting, on-demand and incompatible states.
        /// </summary>
        [SerializeField] private Image m_ImgDownloadProgress = null;
        [SerializeField] private Text m_TxtDownloadState = null;
        /// <summary>
        /// HandleDownloadState sets this button's interactable flag without a null check, so it
        /// must be assigned in the prefab.
        /// </summary>
        [SerializeField] private Button m_BtnRunPresentation = null;
        /// <summary>
        /// The download and pause buttons are toggled by state: download shows for ON_DEMAND and
        /// PAUSED, and pause shows only while DOWNLOADING.
        /// </summary>
        [SerializeField] private Button m_BtnDownload = null;
        [SerializeField] private Button m_BtnPause = null;

        // Submenu
        [SerializeField] private Button m_BtnOnDemand = null;
        /// <summary>
        /// Opened and closed only by the two submenu buttons wired in Start.
        /// </summary>
        [SerializeField] private GameObject m_Submenu = null;
        [SerializeField] private Button m_BtnShowSubmenu = null;
        [SerializeField] private Button m_BtnCloseSubmenu = null;

        // Presentation not ready
        [SerializeField] private GameObject m_NotReadyObject = null;

        // Row mode
        [SerializeField] private Image m_ImgRowType = null;
        /// <summary>
        /// The row-mode fields are optional, and every use of them is null-checked, so grid prefabs
        /// can leave them empty.
        /// </summary>
        [SerializeField] private Sprite m_FileSprite = null;
        [SerializeField] private Text m_TxtPresentationSize = null;
        [SerializeField] private Text m_TxtPresentationType = null;

        /// <summary>
        /// Filled by InitializeDependencies, which must run before Init or any button handler.
        /// </summary>
        private ILocalizationController m_LocalizationController;
        private ICalraToFileManager m_CalraToFileManager;
        private IHttpService m_HttpService;


        public override void InitializeDependencies()
        {
            // Declares the three interfaces this view needs and then reads each one back from the
            // injection container.
            InjectDependencies<ILocalizationController, ICalraToFileManager, IHttpService>();

            m_LocalizationController = Dependencies<ILocalizationController>();
            m_CalraToFileManager = Dependencies<ICalraToFileManager>();
            m_HttpService = Dependencies<IHttpService>();
        }

        private void Start()
        {
            // The null-conditional calls skip buttons missing from the prefab. The handlers read
            // SourceFile, which is set only by Init.
            m_BtnRunPresentation?.onClick.AddListener(() => RunPresentation());
            m_BtnDownload?.onClick.AddListener(() => DownloadPresentation());
            m_BtnPause?.onClick.AddListener(() => PauseDownload());
            m_BtnOnDemand?.onClick.AddListener(() => SetOnDemand());
            m_BtnShowSubmenu?.onClick.AddListener(() => m_Submenu.SetActive(true));
            m_BtnCloseSubmenu?.onClick.AddListener(() => m_Submenu.SetActive(false));
        }

        /// <summary>
        /// Subscribes before drawing, so no change between the two steps is lost. Then it draws the
        /// current state, the thumbnail, the type badge, the name, the size and the background
        /// tint.
        /// </summary>
        public async Task Init(BaseFileController file)
        {
            SourceFile = file;

            SourceFile.Model.FileState.OnValueChanged += HandleOnFileStateChanged;
            SourceFile.Model.DownloadProgress.OnValueChanged += HandleOnDownloadProgressChanged;
            // Thumbnail may be null. In that case there is no subscription, and HandleThumbnail
            // falls back to the folder sprite for folders.
            if (SourceFile.Model.Thumbnail != null) SourceFile.Model.Thumbnail.Image.OnValueChanged += HandleThumbnailChanged;


            // The change events report only later changes, so the current state is drawn once
            // here.
            HandleDownloadState(SourceFile.Model.FileState.Value);
            HandleThumbnail();

            if (SourceFile.Model.FileType == FileTypes.Folder)
            {
                if (m_ImgRowType != null)
                {
                    m_ImgRowType.sprite = m_FolderSprite;
                }

                if (m_ImgPresentationType != null) m_ImgPresentationType.gameObject.SetActive(false);
                if (m_TxtPresentationType != null) m_TxtPresentationType.text = "";
            }
            else
            {
                // Every non-folder is cast to CalraToFileController and then dereferenced in the
                // switch, so any other non-folder controller type would fail here.
                var presentationFile = SourceFile as CalraToFileController;

                if (m_ImgRowType != null)
                {
                    m_ImgRowType.sprite = m_FileSprite;
                }

                // The content type comes from the file extension, through the manager's file
                // system.
                switch (m_CalraToFileManager.FileSystem.GetContentType(presentationFile.FileModel.Extension))
                {
                    case ContentType.Presentation:
                        // A presentation with a 3D asset gets the 3D badge; one without hides both
                        // icons and is labelled "2D".
                        if (presentationFile.FileModel.Has3DAsset)
                        {
                            if (m_ImgPresentationType != null) m_ImgPresentationType.sprite = m_Sprite3D;
                            if (m_ImgRowType != null) m_ImgRowType.sprite = m_Sprite3D;
                            if (m_TxtPresentationType != null) m_TxtPresentationType.text = "3D";
                        }
                        else
                        {
                            if (m_ImgPresentationType != null) m_ImgPresentationType.gameObject.SetActive(false);
                            if (m_ImgRowType != null) m_ImgRowType.gameObject.SetActive(false);
                            if (m_TxtPresentationType != null) m_TxtPresentationType.text = "2D";
                        }

                        break;
                    case ContentType.AR:
                        if (m_ImgPresentationType != null) m_ImgPresentationType.sprite = m_SpriteAR;
                        if (m_ImgRowType != null) m_ImgRowType.sprite = m_SpriteAR;
                        if (m_TxtPresentationType != null) m_TxtPresentationType.text = "AR";
                        break;
                    case ContentType.VR:
                        if (m_ImgPresentationType != null) m_ImgPresentationType.sprite = m_SpriteXR;
                        if (m_ImgRowType != null) m_ImgRowType.sprite = m_SpriteXR;
                        if (m_TxtPresentationType != null) m_TxtPresentationType.text = "VR";
                        break;
                    // Unknown types hide the badge image but keep the file sprite as the row icon,
                    // and show a localized generic label.
                    default:
                        if (m_ImgPresentationType != null) m_ImgPresentationType.gameObject.SetActive(false);
                        if (m_TxtPresentationType != null)
                            m_TxtPresentationType.text = m_LocalizationController.GetLocalizationText("lbl_dm_type_file");
                        break;
                }
            }

            m_TxtPresentationName.text = SourceFile.Model.Name;
            // If the name wraps taller than the label's rect, the font shrinks by one point, for
            // example from 24 to 23. This happens only once, so a very long name can still
            // overflow.
            if (m_TxtPresentationName.preferredHeight > m_TxtPresentationName.rectTransform.sizeDelta.y)
            {
                m_TxtPresentationName.fontSize -= 1;
            }

            if (m_TxtPresentationSize != null)
            {
                // Turns the byte count into readable size text through StringUtils.
                m_TxtPresentationSize.text = StringUtils.ConvertSizeInBytesToText(SourceFile.Model.Size);
            }

            // Names the GameObject after the file, so entries can be told apart in the scene
            // hierarchy.
            gameObject.name = SourceFile.Model.Name;
            // The pattern binds background only when the parent and its Background are both
            // non-null; files without a parent folder keep the prefab tint.
            if (SourceFile.Model.Parent?.FolderModel.Background is { } background)
            {
                background.Image.OnValueChanged += HandleBackgourdImageAsync;
                // Applies the tint at once if the parent's image is already loaded; a null image
                // is left to the change event.
                if (background.Image.Value != null)
                {
                    HandleBackgourdImageAsync(null, SourceFile.Model.Parent.FolderModel.Background.Image.Value);
                }
            }
        } 

        /// <summary>
        /// An async void event handler. It awaits the texture's average colour, disposes the
        /// finished task, classifies the colour as light or dark and retints the background.
        /// </summary>
        private async void HandleBackgourdImageAsync(object sender, Texture2D image)
        {
            var averageColorTask = ColorUtils.GetAverageColorFromTextureAsync(image);
            Color32 averageColor = await averageColorTask;
            averageColorTask.Dispose();
            bool isBackgroundLight = ColorUtils.IsColorLight(averageColor);
            ChangeBackgroundColor(isBackgroundLight);
        }

        /// <summary>
        /// A light image gets a black tint and a dark one gets white, for contrast. Only RGB
        /// changes; alpha is copied from the current colour.
        /// </summary>
        private void ChangeBackgroundColor(bool isBackgroundLight)
        {
            if (isBackgroundLight)
            {
                if (m_ImgBackground != null) m_ImgBackground.color = new Color(0, 0, 0, m_ImgBackground.color.a);
            }
            else
            {
                if (m_ImgBackground != null) m_ImgBackground.color = new Color(1, 1, 1, m_ImgBackground.color.a);
            }
        }

        private void HandleThumbnailChanged(object sender, Texture2D texture)
        {
            HandleThumbnail();
        }


        /// <summary>
        /// Handles three cases: a loaded thumbnail becomes a sprite; a thumbnail not yet loaded
        /// triggers a load; a folder with no Thumbnail object gets the folder sprite.
        /// </summary>
        private void HandleThumbnail()
        {
            if (m_ImgPresentationImage != null)
            {
                if (SourceFile.Model.Thumbnail != null)
                {
                    Texture2D image = SourceFile.Model.Thumbnail.Image.Value;
                    if (image != null)
                    {
                        // Builds a sprite that covers the whole texture, with its pivot at the
                        // centre.
                        m_ImgPresentationImage.sprite = Sprite.Create(image,
                            new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
                    }
                    else
                    {
                        // The load is not awaited. When the image arrives, the Image change event
                        // calls HandleThumbnailChanged, which reruns this method and creates the
                        // sprite.
                        SourceFile.Model.Thumbnail.LoadThumbnailAsync();

                        Debug.Log($"Thumbnail texture for {SourceFile.Model.Name} is null");
                    }
                }
                else
                {
                    if (SourceFile.Model.FileType == FileTypes.Folder)
                    {
                        m_ImgPresentationImage.sprite = m_FolderSprite;
                        // A zero sizeDelta makes the rect exactly the size spanned by its anchors.
                        m_ImgPresentationImage.rectTransform.sizeDelta = Vector2.zero;
                    }
                }
            }
        }

        /// <summary>
        /// The progress value goes straight into fillAmount, which Unity's Image uses on a 0 to 1
        /// scale.
        /// </summary>
        private void HandleOnDownloadProgressChanged(object sender, float e)
        {
            if (m_ImgDownloadProgress != null)
            {
                m_ImgDownloadProgress.fillAmount = e;
            }
        }

        private void RunPresentation()
        {
            // The run button is interactable only in the states HandleDownloadState allows, so
            // this is reached for completed files and for folders.
            m_CalraToFileManager.Open(SourceFile);
        }

        private void DownloadPresentation()
        {
            // Acts only on PAUSED, which resumes, or ON_DEMAND, which starts the download; in
            // other states the press does nothing. These are the two states in which the download
            // button is shown.
            if (SourceFile.Model.FileState.Value == FileStates.PAUSED)
            {
                m_CalraToFileManager.DownloadWhilePaused(SourceFile);
            }
            else if (SourceFile.Model.FileState.Value == FileStates.ON_DEMAND)
            {
                m_CalraToFileManager.DownloadOnDemandFileAsync(SourceFile);
            }
        }

        private void PauseDownload()
        {
            m_CalraToFileManager.PauseDownload();
        }

        // ON DEMAND

        private void SetOnDemand()
        {
            // Adds the model to the manager's on-demand filter without awaiting, then moves the
            // controller to ON_DEMAND; this view follows through its FileState subscription.
            m_CalraToFileManager.SetOnDemandFileFilterAsync(SourceFile.Model, true);
            SourceFile.SetFileState(FileStates.ON_DEMAND);
        }

        private void HandleOnFileStateChanged(object sender, FileStates e)
        {
            HandleDownloadState(e);
        }

        /// <summary>
        /// Maps each file state to the status text, the progress fill, which of download or pause
        /// is shown, and whether the item can be run.
        /// </summary>
        private void HandleDownloadState(FileStates newState)
        {
            switch (newState)
            {
                // INIT and COMPLETED are handled the same way: the status panel and the not-ready
                // overlay are hidden and the item can be run.
                case FileStates.INIT:
                case FileStates.COMPLETED:
                {
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(false);
                    m_BtnRunPresentation.interactable = true;
                    m_NotReadyObject?.SetActive(false);
                    break;
                }
                case FileStates.DOWNLOADING:
                {
                    // In the transient states folders stay runnable and files do not, so a folder
                    // can still be opened while its contents download.
                    m_BtnRunPresentation.interactable = SourceFile.Model.FileType == FileTypes.Folder;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_meeting_downloading");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = SourceFile.Model.DownloadProgress.Value;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(false);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(true);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    if (SourceFile.Model.FileType != FileTypes.Folder) m_NotReadyObject?.SetActive(true);
                    break;
                }
                // COVERTING is the enum member's own spelling. Conversion shows no progress and
                // neither download nor pause.
                case FileStates.COVERTING:
                {
                    m_BtnRunPresentation.interactable = SourceFile.Model.FileType == FileTypes.Folder;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_meeting_converting");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = 0;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(false);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(false);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    if (SourceFile.Model.FileType != FileTypes.Folder) m_NotReadyObject?.SetActive(true);
                    break;
                }
                case FileStates.IN_QUEUE:
                {
                    m_BtnRunPresentation.interactable = SourceFile.Model.FileType == FileTypes.Folder;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_meeting_queue");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = SourceFile.Model.DownloadProgress.Value;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(false);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(false);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    if (SourceFile.Model.FileType != FileTypes.Folder) m_NotReadyObject?.SetActive(true);
                    break;
                }
                case FileStates.ON_DEMAND:
                {
                    m_BtnRunPresentation.interactable = SourceFile.Model.FileType == FileTypes.Folder;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_meeting_demand");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = 0;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(true);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(false);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    if (SourceFile.Model.FileType != FileTypes.Folder) m_NotReadyObject?.SetActive(true);
                    break;
                }
                // Unlike the other states, PAUSED shows the not-ready overlay even for folders.
                case FileStates.PAUSED:
                {
                    m_BtnRunPresentation.interactable = SourceFile.Model.FileType == FileTypes.Folder;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_meeting_paused");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = SourceFile.Model.DownloadProgress.Value;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(true);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(false);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    m_NotReadyObject?.SetActive(true);
                    break;
                }
                // INCOMPATIBLE is the only non-default state that blocks running for folders too.
                case FileStates.INCOMPATIBLE:
                {
                    m_BtnRunPresentation.interactable = false;
                    if (m_TxtDownloadState != null) m_TxtDownloadState.text = m_LocalizationController.GetLocalizationText("txt_incompatible");
                    if (m_ImgDownloadProgress != null) m_ImgDownloadProgress.fillAmount = 0;
                    if (m_BtnDownload != null) m_BtnDownload.gameObject.SetActive(false);
                    if (m_BtnPause != null) m_BtnPause.gameObject.SetActive(false);
                    if (m_DownloadStatusObject != null) m_DownloadStatusObject.SetActive(true);
                    if (SourceFile.Model.FileType != FileTypes.Folder) m_NotReadyObject?.SetActive(true);
                    break;
                }
                default:
                {
                    // An unlisted state only logs a warning, and the controls keep whatever the
                    // previous state set.
                    Debug.LogWarning("Not recognized FileState of CalraToFile");
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the same handlers Init added. Thumbnail is null-checked again because it may
        /// never have been subscribed. base.OnDestroy runs last.
        /// </summary>
        protected override void OnDestroy()
        {
            if (SourceFile != null)
            {
                SourceFile.Model.FileState.OnValueChanged -= HandleOnFileStateChanged;
                if (SourceFile.Model.Thumbnail != null) SourceFile.Model.Thumbnail.Image.OnValueChanged -= HandleThumbnailChanged;
                SourceFile.Model.DownloadProgress.OnValueChanged -= HandleOnDownloadProgressChanged;
            }

            if (SourceFile?.Model.Parent?.FolderModel.Background is { } background)
            {
                background.Image.OnValueChanged -= HandleBackgourdImageAsync;
            }

            base.OnDestroy();
        }
    }
}
