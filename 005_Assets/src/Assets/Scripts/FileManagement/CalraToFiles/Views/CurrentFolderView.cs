/*
 * Shows the current folder's contents as a grid or a list of items, and keeps a background image
 * or color in step with that folder. InitializeDependencies resolves the services. OnInitialized
 * then does one of two things: it hands off to an automatic meeting close and stops, or it renders
 * the current folder, subscribes to folder changes, and starts the location and sync services. A
 * change to a different folder moves the background-image subscription to the new folder, picks a
 * background and rebuilds the item list. The rebuild clears both containers, puts an up-to-parent
 * item first when the folder is a non-root child, and then a coroutine adds one item view per
 * frame. SetGridLayout and SetRowLayout switch the visible container and rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.LocationManagement;
using CalraTo.MeetingsManagement;
using CalraTo.SceneManagement;
using CalraTo.SyncManagement;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.FileManagement.CalraToFiles.Views
{
  public class CurrentFolderView : DependencyInjectionFramework.BaseInjectingMonoBehaviour
  {
    [SerializeField]
    private GameObject m_FileGridPrefab;
    [SerializeField]
    private GameObject m_FileRowPrefab;
    [SerializeField]
    private GameObject m_UpToParentGridPrefab;
    [SerializeField]
    private GameObject m_UpToParentRowPrefab;
    [SerializeField]
    private Transform m_FilesGridContent;
    [SerializeField]
    private Transform m_FilesRowContent;
    [SerializeField]
    private GameObject m_GridLayoutObject;
    [SerializeField]
    private GameObject m_RowLayoutObject;
    [SerializeField]
    private Button m_BtnEndMeeting;
    [SerializeField]
    private GameObject m_EndMeetingDialog;
    [SerializeField]
    private GameObject m_LoadingIcon;
    [SerializeField]
    private Image m_CustomizedBackground;

    /// <summary>
    /// Picks which prefab pair and container the rebuild and InstantiateFiles use; the view starts
    /// in grid mode.
    /// </summary>
    private bool m_IsGridLayout = true;
    private ICalraToFileManager m_CalraToFileManager;
    private ICurrentFolderController m_CurrentFolderController;
    private ILocationController m_LocationController;
    private IMeetingsController m_MeetingsController;
    private ISceneManager m_SceneManager;
    private ISyncManager m_SyncManager { get; set; }
    /// <summary>
    /// Holds the running InstantiateFiles coroutine so a rebuild can stop it before clearing
    /// content; it is set back to null when the coroutine finishes.
    /// </summary>
    private IEnumerator m_InstantiateCoroutine;
    /// <summary>
    /// The folder whose background-image event this view is subscribed to;
    /// HandleOnCurrentFolderChanged compares against it to skip repeat notifications.
    /// </summary>
    private CalraToFolderController m_CurrentFolder;
    /// <summary>
    /// Checksum of the background last turned into a sprite, so the sprite is rebuilt only when the
    /// checksum differs or no sprite is set.
    /// </summary>
    private string m_DisplayedBackgroundChecksum { get; set; }

    /// <summary>
    /// Every later method reads these fields, so this must run before them.
    /// </summary>
    public override void InitializeDependencies()
    {
      InjectDependencies<
        ICalraToFileManager,
        ILocationController,
        IMeetingsController,
        ISceneManager,
        ISyncManager,
        ICurrentFolderController>();

      m_CalraToFileManager = Dependencies<
        ICalraToFileManager>();
      m_LocationController = Dependencies<
        ILocationController>();
      m_MeetingsController = Dependencies<
        IMeetingsController>();
      m_SceneManager = Dependencies<ISceneManager>();
      m_SyncManager = Dependencies<ISyncManager>();
      m_CurrentFolderController = Dependencies<
        ICurrentFolderController>();
    }

    public override async void OnInitialized()
    {
      // When an AutoCloseMeetingHandler is in the scene, the meeting is closed at its forced end
      // time and the handler is destroyed. The method then returns without rendering, subscribing,
      // or starting location and sync.
      var autoCloseMeetingHandler =
        FindObjectOfType<AutoCloseMeetingHandler>();
      if (autoCloseMeetingHandler != null)
      {
        m_MeetingsController.AutomaticalyCloseMeeting(
          autoCloseMeetingHandler.ForcedEndTime);

        Destroy(autoCloseMeetingHandler.gameObject);
        return;
      }
      else
      {
        // The first folder is rendered directly because the change subscription is only added
        // below.
        if(m_CurrentFolderController.CurrentFolder.Value != null)
        {
          HandleOnCurrentFolderChanged(null,
          m_CurrentFolderController.CurrentFolder.Value);

          // m_CurrentFolder now holds this folder. The image was already applied inside the call
          // above, so this second pass hits the checksum guard and does not rebuild the sprite.
          if(m_CurrentFolder.FolderModel.Background?.Image.Value != null)
          {
            BackgroundImageUpdated(null, m_CurrentFolder.FolderModel.Background.Image.Value);
          }
        }
        else
        {
          Debug.LogWarning("Current folder is null");
        }
      }

      m_CurrentFolderController.CurrentFolder.OnValueChanged +=
        HandleOnCurrentFolderChanged;

      // The location service is started only if location can't already be read, and sync only if
      // it isn't already running.
      if (!m_LocationController.CanGetLocation())
      {
        await m_LocationController.StartLocationService();
      }

      if (!m_SyncManager.IsSyncing())
      {
        m_SyncManager.SyncData();
      }
    }

    private void Start()
    {
      m_LoadingIcon?.SetActive(true);

      // Coming back from the file links screen reopens the end-meeting dialog.
      if (m_SceneManager.GetPreviousScene() == nameof(SceneManagement.SceneManager.Scene.FileLinksScreen))
      {
        m_EndMeetingDialog.SetActive(true);
      }

      // Asks for confirmation only if a presentation meeting was created; otherwise it goes
      // straight to the home screen.
      m_BtnEndMeeting.onClick.AddListener(() =>
      {
        if (m_MeetingsController.IsPresentationMeetingCreated())
        {
          m_EndMeetingDialog.SetActive(true);
        }
        else
        {
          m_SceneManager.LoadSceneAsync(nameof(SceneManagement.SceneManager.Scene.HomeScreen));
        }
      });
    }

    private void OnApplicationPause(bool isPauseInvoked)
    {
      m_MeetingsController.OnApplicationPaused(isPauseInvoked);
    }

    /// <summary>
    /// Switches the visible container before rebuilding so the new items land in the one that is
    /// shown.
    /// </summary>
    public async void SetGridLayout()
    {
      m_IsGridLayout = true;
      m_RowLayoutObject.SetActive(false);
      m_GridLayoutObject.SetActive(true);
      await InitCurrentFolderFiles();
    }

    public async void SetRowLayout()
    {
      m_IsGridLayout = false;
      m_GridLayoutObject.SetActive(false);
      m_RowLayoutObject.SetActive(true);
      await InitCurrentFolderFiles();
    }

    public bool IsGridLayout()
    {
      return m_IsGridLayout;
    }

    /// <summary>
    /// Stops any unfinished InstantiateFiles coroutine first, so it can't keep adding items after
    /// the containers are cleared. With no current folder it returns with both containers empty and
    /// the loading icon still shown.
    /// </summary>
    public async Task InitCurrentFolderFiles()
    {
      m_LoadingIcon?.SetActive(true);
      if (m_InstantiateCoroutine != null)
      {
        StopCoroutine(m_InstantiateCoroutine);
      }
      DestroyContent();

      if (m_CurrentFolderController.CurrentFolder.Value == null)
      {
        return;
      }

      // The up-to-parent item is added only in a non-root folder that has a parent, and goes to
      // sibling index 0.
      if (m_CurrentFolderController.CurrentFolder.Value !=
        m_CalraToFileManager.RootFolder)
      {
        if (m_CurrentFolderController.CurrentFolder.Value.FolderModel.Parent != null)
        {
          if (m_IsGridLayout)
          {
            GameObject currentFileGridObj = Instantiate(m_UpToParentGridPrefab,
            m_FilesGridContent);
            currentFileGridObj.transform.SetSiblingIndex(0);
          }
          else
          {
            GameObject currentFileGridObj = Instantiate(m_UpToParentRowPrefab,
            m_FilesRowContent);
            currentFileGridObj.transform.SetSiblingIndex(0);
          }


        }
      }

      // Folders sort first because true ranks above false in a descending order; names then sort
      // ascending. Example: folder "Zed" and files "b.pdf", "a.txt" give Zed, a.txt, b.pdf.
      var files = m_CurrentFolderController.CurrentFolder.Value.FolderModel.Children
        .OrderByDescending(x =>
          x.Model.FileType == CalraToFiles.Enums.FileTypes.Folder)
        .ThenBy(x => x.Model.Name).ToList();
      // The coroutine runs over later frames while this method carries on at once.
      m_InstantiateCoroutine = InstantiateFiles(files);
      StartCoroutine(m_InstantiateCoroutine);

      // Re-enables the content size fitters that DestroyContent turned off; the row layout also
      // re-enables the fitter on the wrapper parent if there is one.
      if (m_IsGridLayout)
      {
        m_FilesGridContent.GetComponent<ContentSizeFitter>().enabled = true;
      }
      else
      {
        var wrapperContentGridFitter = m_FilesRowContent.parent.GetComponent<ContentSizeFitter>();
        if (wrapperContentGridFitter != null)
        {
          wrapperContentGridFitter.enabled = true;
        }
        m_FilesRowContent.GetComponent<ContentSizeFitter>().enabled = true;
      }

      // Hidden as soon as the coroutine starts, not when every item has been created.
      m_LoadingIcon?.SetActive(false);
    }

    /// <summary>
    /// Creates one item per frame. Sibling index i + 1 keeps slot 0 for the up-to-parent item; for
    /// example, the third child (i = 2) goes to index 3.
    /// </summary>
    private IEnumerator InstantiateFiles(List<BaseFileController> files)
    {
      for (int i = 0; i < files.Count; i++)
      {
        var file = files[i];
        GameObject fileObj;
        if (m_IsGridLayout)
        {
          fileObj = Instantiate(m_FileGridPrefab, m_FilesGridContent);
          fileObj.transform.SetSiblingIndex(i + 1);
        }
        else
        {
          fileObj = Instantiate(m_FileRowPrefab, m_FilesRowContent);
          fileObj.transform.SetSiblingIndex(i + 1);
        }

        fileObj.GetComponent<CalraToFileView>().Init(file);
        yield return null;
      }

      // Cleared so the next rebuild doesn't try to stop a coroutine that has already finished.
      m_InstantiateCoroutine = null;
    }

    /// <summary>
    /// Clears both containers whatever the layout, turning off each fitter before removal.
    /// DestroyImmediate detaches the child at once, which makes childCount drop so the while loop
    /// ends.
    /// </summary>
    public void DestroyContent()
    {
      if (m_FilesGridContent.childCount > 0)
      {
        m_FilesGridContent.GetComponent<ContentSizeFitter>().enabled = false;
        while (m_FilesGridContent.childCount > 0)
        {
          DestroyImmediate(m_FilesGridContent.GetChild(0).gameObject);
        }
      }

      if(m_FilesRowContent.childCount > 0)
      {
        m_FilesRowContent.GetComponent<ContentSizeFitter>().enabled = false;
        while (m_FilesRowContent.childCount > 0)
        {
          DestroyImmediate(m_FilesRowContent.GetChild(0).gameObject);
        }
      }
    }

    /// <summary>
    /// Only writes a timestamped log line in debug builds.
    /// </summary>
    public void OpenedPreview(string message)
    {
      if (Debug.isDebugBuild)
      {
        Debug.Log("Opened from ios at time: " + System.DateTime.Now);
      }
    }

    /// <summary>
    /// After logging in debug builds, it tells the file manager that the preview closed.
    /// </summary>
    public void ClosedPreview(string message)
    {
      if (Debug.isDebugBuild)
      {
        Debug.Log("Closed from ios at time: " + System.DateTime.Now);
      }

      m_CalraToFileManager.IOsFilePreviewClosed();
    }

    /// <summary>
    /// Moves the BackgroundImageUpdated subscription from the old folder to the new one, so only
    /// image changes on the shown folder reach this view.
    /// </summary>
    private async void HandleOnCurrentFolderChanged(object sender, CalraToFolderController currentFolder)
    {
      if(m_CurrentFolder == currentFolder)
      {
        return;
      }

      if (m_CurrentFolder != null && m_CurrentFolder.FolderModel.Background != null)
      {
        m_CurrentFolder.FolderModel.Background.Image.OnValueChanged -= BackgroundImageUpdated;
      }

      if (currentFolder.FolderModel.Background != null)
      {
        currentFolder.FolderModel.Background.Image.OnValueChanged += BackgroundImageUpdated;
      }

      m_CurrentFolder = currentFolder;

      // Background order: a loaded image first, then the style color, otherwise the background is
      // hidden.
      if(m_CurrentFolder.FolderModel.Background?.Image.Value != null)
      {
        HandleCustomBackgroundImage(m_CurrentFolder.FolderModel.Background.Image.Value);
      }
      else if(m_CurrentFolder.FolderModel.Settings?.Style != null)
      {
        // The sprite is cleared so the style color fills the Image on its own.
        m_CustomizedBackground.sprite = null;
        m_CustomizedBackground.color = m_CurrentFolder.FolderModel.Settings.Style.BackgroundColorAsColor.Value;
        m_CustomizedBackground.gameObject.SetActive(true);
      }
      else
      {
        m_CustomizedBackground.gameObject.SetActive(false);
      }

      await InitCurrentFolderFiles();
    }

    private void BackgroundImageUpdated(object sender, Texture2D backgroundImage)
    {
      HandleCustomBackgroundImage(backgroundImage);
    }

    /// <summary>
    /// A null image leaves the background as it is. The sprite covers the whole texture with a
    /// centred pivot, and the color is set to white so it shows untinted.
    /// </summary>
    private void HandleCustomBackgroundImage(Texture2D image)
    {
      if (image != null)
      {
        if (m_DisplayedBackgroundChecksum != m_CurrentFolder.FolderModel.Background.Checksum
          || m_CustomizedBackground.sprite == null)
        {
          // Create sprite from the texture
          var sprite = Sprite.Create(image,
                          new Rect( 0, 0, image.width, image.height ),
                          new Vector2(0.5f, 0.5f));

          // Set sprite to the background
          m_CustomizedBackground.sprite = sprite;
          m_CustomizedBackground.color = Color.white;

          // Set image ratio
          var aspectRatioFitter = m_CustomizedBackground.GetComponent<AspectRatioFitter>();
          if(aspectRatioFitter != null)
          {
            // Width divided by height; for example, a 1920x1080 texture gives about 1.78.
            aspectRatioFitter.aspectRatio = sprite.rect.width / sprite.rect.height;
          }

          // Set the active background checksum
          m_DisplayedBackgroundChecksum = m_CurrentFolder.FolderModel.Background.Checksum;
        }

        // Show custom background
        if (!m_CustomizedBackground.gameObject.activeInHierarchy)
        {
          m_CustomizedBackground.gameObject.SetActive(true);
        }
      }
    }

    /// <summary>
    /// While a sync runs, folder-change notifications are detached. When it ends, the current
    /// folder is handled once and the subscription is restored; if the folder did not change, that
    /// call returns early.
    /// </summary>
    private async void HandleOnFilesSyncChanged(bool start)
    {
      if (start)
      {
        m_CurrentFolderController.CurrentFolder.OnValueChanged -=
        HandleOnCurrentFolderChanged;
      }
      else
      {
        HandleOnCurrentFolderChanged(this, m_CurrentFolderController.CurrentFolder.Value);
        m_CurrentFolderController.CurrentFolder.OnValueChanged +=
          HandleOnCurrentFolderChanged;
      }
    }

    /// <summary>
    /// Removes both subscriptions so the folder controller and the background model no longer call
    /// into this destroyed view.
    /// </summary>
    protected override void OnDestroy()
    {
      m_CurrentFolderController.CurrentFolder.OnValueChanged -=
        HandleOnCurrentFolderChanged;

      if (m_CurrentFolder != null && m_CurrentFolder.FolderModel.Background != null)
      {
        m_CurrentFolder.FolderModel.Background.Image.OnValueChanged -= BackgroundImageUpdated;
      }

      base.OnDestroy();
    }
  }
}
