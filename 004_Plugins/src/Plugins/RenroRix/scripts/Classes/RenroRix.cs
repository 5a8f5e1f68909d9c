/*
 * MonoBehaviour that hands a presentation to the viewer. ShowPresentation checks the folder,
 * publishes the caller's settings into Common and the static ViewerData, and then raises
 * OnShowPresentation. Its own handler, subscribed in Awake, starts the meeting through
 * CalraToApplicationManager.StartViewer and loads the PresentationViewer scene with the injected
 * ISceneManager. InitializeDependencies supplies that scene manager, so it must run before a
 * presentation is shown. When the viewer exits later, the close callback installed here passes
 * control to the caller and then loads the files scene.
 */
using System;
using System.IO;

using UnityEngine;

using LORVALIN.Unity;

using DependencyInjectionFramework;

using CalraTo.Shared;
using CalraTo.SceneManagement;

public class RenroRix : BaseInjectingMonoBehaviour
{
    /// <summary>
    /// Set in the Inspector and copied to ViewerData.AutoCloseMeetingMinutes on each
    /// ShowPresentation call.
    /// </summary>
    public int AutoCloseMeetingMinutes;

    #region Events

    public event EventHandler                    OnShowPresentation;
    public event EventHandler<EventArgs<InitViewerError>> OnShowPresentationError;

    #endregion

    #region Events handler

    private void Handle_OnShowPresentationError(object sender, EventArgs<InitViewerError> e)
    {
        // Here the error is only logged; other subscribers decide how to react.
        Debug.LogError("PRESENTATION VIEWER INIT ERROR: " + e.Value);
    }

    /// <summary>
    /// StartViewer runs before the scene load, so the open is logged and the meeting started before
    /// the viewer scene comes up.
    /// </summary>
    private async void Handle_OnShowPresentation(object sender, EventArgs e)
    {
        CalraToApplicationManager.StartViewer();
        await m_SceneManager.LoadSceneAsync("PresentationViewer");
    }

    #endregion

    #region Injected services

    private ISceneManager m_SceneManager { get; set; }

    #endregion

    #region Dependencies initialization

    public override void InitializeDependencies()
    {
        InjectDependencies<ISceneManager>();
        m_SceneManager = Dependencies<ISceneManager>();
    }

    #endregion

    #region Unity callbacks

    protected override void Awake()
    {
        base.Awake();

        OnShowPresentation      += Handle_OnShowPresentation;
        OnShowPresentationError += Handle_OnShowPresentationError;
    }

    protected override void OnDestroy()
    {
        OnShowPresentation      -= Handle_OnShowPresentation;
        OnShowPresentationError -= Handle_OnShowPresentationError;

        base.OnDestroy();
    }

    #endregion

    #region Public methods

    public void ShowPresentation(PresentationViewerData presentationViewerData)
    {
        // A missing folder raises PRESENTATION_NOT_FOUND and returns before any shared state
        // changes, so ViewerData keeps the values from the previous presentation.
        if (!Directory.Exists(presentationViewerData.PresentationPath))
        {
            if ( null != OnShowPresentationError )
            {
                OnShowPresentationError(this, new EventArgs<InitViewerError>(InitViewerError.PRESENTATION_NOT_FOUND));
            }
            return;
        }

        Common.SetCurrentPresentation(presentationViewerData.PresentationPath, 
                                      presentationViewerData.PresentationFileName, 
                                      presentationViewerData.PresentationID, 
                                      presentationViewerData.PresentationVersion);

        // The wrapper passes the meetings to the caller's callback first and then loads the files
        // scene, so the close step in ExitViewer also returns the app to that scene.
        ViewerData.OnClosePresentationMeeting      = async delegate(System.Collections.ICollection x)
        {
            presentationViewerData.OnClosePresentationMeeting(x);
            await m_SceneManager.LoadSceneAsync(FILE_SCENE_NAME);
        };
        ViewerData.OnOpenPresentationMeetingStatistics = presentationViewerData.OnOpenPresentationMeetingStatistics;

        ViewerData.DeviceID  = presentationViewerData.DeviceID;
        ViewerData.UserIsCM  = presentationViewerData.UserIsCM;
        ViewerData.CMEnabled = presentationViewerData.CMEnabled;
        ViewerData.CompanyID = presentationViewerData.CompanyID;
        ViewerData.UserID    = presentationViewerData.UserID;
        // FullName makes the path absolute: a relative OfflineUserPath such as "user" becomes
        // user/StatisticsTemp, resolved against the current directory.
        ViewerData.StatisticsTempPath = new DirectoryInfo(Path.Combine(presentationViewerData.OfflineUserPath, STATISTICS_TEMP_FOLDERNAME)).FullName;
        ViewerData.LogAction = presentationViewerData.LogAction;
        ViewerData.LogActionParams = presentationViewerData.LogActionParams;
        ViewerData.MeetingStatisticManager         = presentationViewerData.MeetingStatisticsController;
        ViewerData.AutoCloseMeetingMinutes         = AutoCloseMeetingMinutes;
        ViewerData.UseKioskMode                    = presentationViewerData.UseKioskMode;
        ViewerData.KioskPIN                        = presentationViewerData.KioskPIN;
        ViewerData.MaxAtlasesPrecentage            = presentationViewerData.MaxAtlasesPrecentage;
        ViewerData.AssetBundlesSize                = presentationViewerData.AssetBundlesSize;
        ViewerData.PresentationSize                = presentationViewerData.PresentationSize;

        // Raised last, so that StartViewer in the handler sees a fully populated ViewerData.
        if ( null != OnShowPresentation )
        {
            OnShowPresentation(this, null);
        }
    }

    #endregion

    #region Data types

    public enum InitViewerError
    {
        PRESENTATION_NOT_FOUND, 
        CONFIG_ERROR, 
        VIEWER_NOT_FOUND
    }

    #endregion

    #region Constants

    private static readonly string PRESENTATION_SCENE_NAME = "CalraToViewer";
    private const string FILE_SCENE_NAME = "FilesScreen";
    private const string STATISTICS_TEMP_FOLDERNAME = "StatisticsTemp";

    #endregion
}
