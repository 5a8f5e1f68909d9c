/*
 * Process-wide static state for the viewer. RenroRix.ShowPresentation writes it,
 * CalraToApplicationManager reads the statistics controller and the callbacks from it, and Clear
 * sets the two managers to null. Values persist across presentations until they are overwritten.
 */
using CalraTo.DataBinding;
using CalraTo.Shared;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public static class ViewerData
{
    #region Properties

    public static string                   CompanyID              { get; set; }
    public static int                      UserID                 { get; set; }
    public static int                      DeviceID               { get; set; }
    public static bool                     CMEnabled              { get; set; }
    public static bool                     UserIsCM               { get; set; }
    public static Action<ICollection>      OnClosePresentationMeeting   { get; set; }
    public static Action                   OnOpenPresentationMeetingStatistics { get; set; }

    public static Action<String> LogAction { get; set; }
    public static Action<String, Dictionary<String, object>> LogActionParams { get; set; }

    public static IMeetingDataManager       MeetingDataManager     { get; set; }
    public static IMeetingStatisticsController MeetingStatisticManager { get; set; }
    /// <summary>
    /// Absolute path that ShowPresentation builds from OfflineUserPath plus StatisticsTemp.
    /// </summary>
    public static String                        StatisticsTempPath     { get; set; }

    /// <summary>
    /// Stores nothing; each read returns DataBindingSingleton.InstanceManager.
    /// </summary>
    public static IDataBindingManager DataBindingManager { get { return DataBindingSingleton.InstanceManager; } }

    public static int AutoCloseMeetingMinutes { get; set; }

    public static bool UseKioskMode { get; set; }
    public static String KioskPIN { get; set; }
    public static int? MaxAtlasesPrecentage { get; set; }
    public static long AssetBundlesSize { get; set; }
    public static long PresentationSize { get; set; }

    #endregion
}
