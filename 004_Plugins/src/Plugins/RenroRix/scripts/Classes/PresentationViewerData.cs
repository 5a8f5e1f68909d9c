/*
 * Plain settings object the host fills before it calls RenroRix.ShowPresentation. ShowPresentation
 * checks PresentationPath, copies most values into the static ViewerData, and wraps
 * OnClosePresentationMeeting with a scene load.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CalraTo.Shared;

public class PresentationViewerData
{
    #region Properties

    public string CompanyID { get; set; }
    public int    UserID    { get; set; }
    public int    DeviceID  { get; set; }
    public bool   UserIsCM  { get; set; }
    public bool   CMEnabled { get; set; }

    //Presentation
    public string PresentationPath       { get; set; }
    public string PresentaionFolderPath  { get; set; }
    public string PresentationFileName   { get; set; }
    public int    PresentationID         { get; set; }
    public int    PresentationVersion    { get; set; }
    /// <summary>
    /// ShowPresentation combines it with a StatisticsTemp subfolder to build
    /// ViewerData.StatisticsTempPath, so Path.Combine needs it to be non-null.
    /// </summary>
    public string OfflineUserPath        { get; set; }
    public bool   UseKioskMode           { get; set; }
    public string KioskPIN               { get; set; }
    public int?   MaxAtlasesPrecentage   { get; set; }
    public long   AssetBundlesSize       { get; set; }
    public long   PresentationSize       { get; set; }

    public int MeetingID      { get; set; }
    public int MeetingLocalID { get; set; }
    /// <summary>
    /// Called by the wrapper that ShowPresentation installs, before the files scene loads. It
    /// receives the controller's PresentationMeetings, or null.
    /// </summary>
    public Action<ICollection> OnClosePresentationMeeting   { get; set; }
    public Action              OnOpenPresentationMeetingStatistics { get; set; }

    public Action<String>                           LogAction { get; set; }
    public Action<String, Dictionary<String, object>> LogActionParams { get; set; }

    public IMeetingStatisticsController MeetingStatisticsController { get; set; }

    #endregion
}
