/*
 * Drives the top status bar. It chooses which buttons, title, logo and search field are visible
 * for the current scene. It toggles the folder view between grid and row layouts, and recolors the
 * bar from the current folder's style. InitializeDependencies fetches the scene manager and folder
 * controller that the other methods use. OnInitialized subscribes to folder changes, and Start
 * wires the button listeners and applies the scene layout. Folder changes and the FilesScreen
 * layout both route to HandleActualFolderCustomStyle, which acts only on FilesScreen. OnDestroy
 * removes both subscriptions.
 */
using CalraTo.FileManagement.CalraToFiles.Controllers;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Views;
using CalraTo.SceneManagement;
using CalraTo.SearchEngine.Views;
using UnityEngine;
using UnityEngine.UI;
using DependencyInjectionFramework;

/// <summary>
/// Class to control the views of status bar
/// </summary>
public class StatusBarView : BaseInjectingMonoBehaviour
{
    //Layout control
    private bool m_GridLayout = true;

    //Buttons
    [SerializeField] private Button m_BtnEndMeeting = null;
    /// <summary>
    /// Visible on both screens but hidden while searching, and recolored through its
    /// CalraToSyncInfoView component.
    /// </summary>
    [SerializeField] private GameObject m_SyncInfoObject = null;
    [SerializeField] private Button m_BtnSearch = null;
    [SerializeField] private Button m_BtnToggleLayout = null;
    [SerializeField] private Image m_ImgToggleLayout = null;
    [SerializeField] private Sprite m_LayoutGridSprite = null;
    [SerializeField] private Sprite m_LayoutRowsSprite = null;
    /// <summary>
    /// Visible only on HomeScreen.
    /// </summary>
    [SerializeField] private Button m_BtnNotifications = null;
    //Images
    [SerializeField] private Image m_ImgLogo = null;
    //Text
    [SerializeField] private Text m_TxtMeetingTitle = null;
    //Search
    [SerializeField] private CalraToFileSearchEngineView m_SearchView = null;
    /// <summary>
    /// Shown only on HomeScreen and left untouched by the search toggle.
    /// </summary>
    [SerializeField] private GameObject m_UserInformationObject = null;

    //Dependencies
    private ISceneManager m_SceneManager;
    private ICurrentFolderController m_CurrentFolderController;
    /// <summary>
    /// Lets the reset branch run once after a styled folder instead of on every unstyled folder
    /// change.
    /// </summary>
    private bool m_DefaultColors = true;


    public override void InitializeDependencies()
    {
        InjectDependencies<ISceneManager,
                                ICurrentFolderController >();

        m_SceneManager = Dependencies<ISceneManager>();
        m_CurrentFolderController = Dependencies<ICurrentFolderController>();
    }

    public override void OnInitialized()
    {
        // Each change of the current folder restyles the bar; removed in OnDestroy.
        m_CurrentFolderController.CurrentFolder.OnValueChanged += HandleActualFolderCustomStyle;
    }

    // Use this for initialization
    void Start()
    {
        m_BtnToggleLayout.onClick.AddListener(delegate { ToggleLayout(); });
        m_BtnSearch.onClick.AddListener(delegate { ShowSearch(true); });
        m_SearchView.CloseSearchingEvent += HandleCloseSearching;

        // Applied once, at Start; later scene changes don't re-run it.
        ShowCorrectLayout(m_SceneManager.GetActualScene());
    }

    private void ShowCorrectLayout(string actualScene)
    {
        // Any other scene name leaves every element as it was set in the scene.
        switch (actualScene)
        {
            case "HomeScreen":
                m_BtnEndMeeting?.gameObject.SetActive(false);
                m_SyncInfoObject?.gameObject.SetActive(true);
                m_BtnSearch?.gameObject.SetActive(false);
                m_BtnToggleLayout?.gameObject.SetActive(false);
                m_BtnNotifications?.gameObject.SetActive(true);
                m_TxtMeetingTitle?.gameObject.SetActive(false);
                m_ImgLogo?.gameObject.SetActive(true);
                m_SearchView?.gameObject.SetActive(false);
                m_UserInformationObject?.SetActive(true);
                break;

            case "FilesScreen":
                m_BtnEndMeeting?.gameObject.SetActive(true);
                m_SyncInfoObject?.gameObject.SetActive(true);
                m_BtnSearch?.gameObject.SetActive(true);
                m_BtnToggleLayout?.gameObject.SetActive(true);
                m_BtnNotifications?.gameObject.SetActive(false);
                m_TxtMeetingTitle?.gameObject.SetActive(true);
                m_ImgLogo?.gameObject.SetActive(false);
                m_SearchView?.gameObject.SetActive(false);
                m_UserInformationObject?.SetActive(false);
                // Applies the style of a folder that is already current when the layout is set.
                // The sender is passed as null because the handler ignores it.
                if (m_CurrentFolderController.CurrentFolder.Value != null)
                    HandleActualFolderCustomStyle(null, m_CurrentFolderController.CurrentFolder.Value);
                break;
        }
    }

    private void HandleActualFolderCustomStyle(object sender, CalraToFolderController e)
    {
        //now only interested in file scene.
        if (m_SceneManager.GetActualScene() == "FilesScreen")
        {
            // Custom colors need both Settings and Style. The text color is used for the sync
            // info, search button, layout button, title and search view, and the background color
            // for the bar's own Image.
            if (e.FolderModel.Settings != null && e.FolderModel.Settings.Style != null)
            {
                m_DefaultColors = false;

                var newcolor = e.FolderModel.Settings.Style.HeaderTextColorAsColor.Value;
                gameObject.GetComponent<Image>().color = e.FolderModel.Settings.Style.HeaderBackgroundColorAsColor.Value;
                m_SyncInfoObject.GetComponent<CalraToSyncInfoView>().ChangeColor(newcolor);
                m_BtnSearch.image.color = newcolor;
                m_BtnToggleLayout.image.color = newcolor;
                m_TxtMeetingTitle.color = newcolor;
                m_SearchView.ChangeColor(newcolor);
            }
            else
            {
                // Resets only if a custom style is currently shown.
                if (!m_DefaultColors)
                {
                    m_DefaultColors = true;

                    var defcolor = Color.white;
                    // Default background is black at 20% opacity, and all foreground elements
                    // return to white.
                    gameObject.GetComponent<Image>().color = new Color(0, 0, 0, 0.2f);
                    m_SyncInfoObject.GetComponent<CalraToSyncInfoView>().ChangeColor(defcolor);
                    m_BtnSearch.image.color = defcolor;
                    m_BtnToggleLayout.image.color = defcolor;
                    m_TxtMeetingTitle.color = defcolor;
                    m_SearchView.ChangeColor(defcolor);
                }
            }
        }
    }

    /// <summary>
    /// Changes current files layout
    /// </summary>
    private void ToggleLayout()
    {
        // Looked up on every click. The flag and the icon still change even when no
        // CurrentFolderView exists.
        var currentFolderView = FindObjectOfType<CurrentFolderView>();
        if (m_GridLayout)
        {
            //change to row layout
            m_GridLayout = false;
            if (currentFolderView != null)
            {
                //Change current view to rows layout
                currentFolderView?.SetRowLayout();
            }

            // The icon shows the layout the next click switches to: the grid icon while rows are
            // shown, and the rows icon while the grid is shown.
            m_ImgToggleLayout.sprite = m_LayoutGridSprite;
        }
        else
        {
            //change to grid layout
            m_GridLayout = true;
            if (currentFolderView != null)
            {
                //Change current view to grid layout
                currentFolderView?.SetGridLayout();
            }

            m_ImgToggleLayout.sprite = m_LayoutRowsSprite;
        }
    }

    /// <summary>
    /// Changes Search view visibility
    /// </summary>
    /// <param name="show">Determines if it must active or inactive the view</param>
    private void ShowSearch(bool show)
    {
        // Opening search hides the bar's buttons, title and sync info; the logo and user
        // information object are not touched.
        m_SearchView?.gameObject.SetActive(show);
        m_BtnEndMeeting?.gameObject.SetActive(!show);
        m_BtnSearch?.gameObject.SetActive(!show);
        m_BtnToggleLayout?.gameObject.SetActive(!show);
        m_BtnNotifications?.gameObject.SetActive(!show);
        m_TxtMeetingTitle?.gameObject.SetActive(!show);
        m_SyncInfoObject?.gameObject.SetActive(!show);
    }

    /// <summary>
    /// Event triggered when close the search view
    /// </summary>
    private void HandleCloseSearching()
    {
        // Raised by the search view's CloseSearchingEvent, which Start subscribes to.
        ShowSearch(false);
    }

    protected override void OnDestroy()
    {
        // Unsubscribes the handlers added in Start and OnInitialized before the base teardown
        // runs.
        m_SearchView.CloseSearchingEvent -= HandleCloseSearching;
        m_CurrentFolderController.CurrentFolder.OnValueChanged -= HandleActualFolderCustomStyle;

        base.OnDestroy();
    }
}
