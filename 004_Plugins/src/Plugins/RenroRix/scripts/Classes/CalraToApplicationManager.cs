/*
 * Static start and exit hooks for the presentation viewer, which work on the shared ViewerData
 * state that RenroRix.ShowPresentation fills in first. StartViewer logs the open and starts a
 * meeting on the statistics controller. ExitViewer unloads assets, closes the statistics and the
 * meeting, raises the close callback, logs the close, and fires the clear-memory event. Clear
 * drops the two manager references.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using CalraTo.Shared;
using CalraTo.RenroRixNS;

using SystemFile = System.IO.File;

public class CalraToApplicationManager : MonoBehaviour
{
    #region Public methods

    public async static void ExitViewer(int furtherMostVisitedSlide, float currentSlideDuration, float presentationDuration, String forcedEndTime = null)
    {
        // Passing true also unloads the objects loaded from the bundles, so this happens before
        // statistics are closed and before the close callback switches scenes.
        AssetBundle.UnloadAllAssetBundles(true);
        await Resources.UnloadUnusedAssets();

        ViewerData.MeetingStatisticManager?.ClosePresentationStatistics(furtherMostVisitedSlide, currentSlideDuration, presentationDuration);
        // With no statistics manager, the coalescing falls back to a completed task, so the await
        // still goes on.
        await (ViewerData.MeetingStatisticManager?.ClosePresentationMeeting(forcedEndTime) ?? System.Threading.Tasks.Task.CompletedTask);

        if ( null != forcedEndTime )
        {
            // Only a forced end time creates this handler. DontDestroyOnLoad keeps it alive
            // through the files-scene load that the close callback starts.
            GameObject autoCloseMeetingHandlerObject = new GameObject("AutoCloseMeetingHandler");
            GameObject.DontDestroyOnLoad(autoCloseMeetingHandlerObject);
            AutoCloseMeetingHandler autoCloseMeetingHandler = autoCloseMeetingHandlerObject.AddComponent<AutoCloseMeetingHandler>();
            autoCloseMeetingHandler.ForcedEndTime = forcedEndTime;
        }

        if ( null != ViewerData.OnClosePresentationMeeting )
        {
            // Receives null when no statistics manager is set.
            ViewerData.OnClosePresentationMeeting(ViewerData.MeetingStatisticManager?.PresentationMeetings);
        }

        if ( null != ViewerData.LogAction )
        {
            ViewerData.LogAction("presentation-close");
        }

        RenroRixEventHepler.FireOnClearMemory();
    }

    public static void StartViewer()
    {
        if ( null != ViewerData.LogActionParams )
        {
            Dictionary<String, object> logParams = new Dictionary<String, object>()
            {
                { "PresentationID",      Common.SelectedPresentationId },
                { "PresentationVersion", Common.SelectedPresentationVersion },
                { "PresentationName",    Common.SelectedPresentationName }
            };
            ViewerData.LogActionParams("presentation-open", logParams);
        }

        ViewerData.MeetingStatisticManager.StartPresentationMeeting(
            Common.SelectedPresentationId,
            Common.SelectedPresentationVersion,
            Common.SelectedPresentationName);
    }

    public static void Clear()
    {
        ViewerData.MeetingDataManager = null;
        ViewerData.MeetingStatisticManager = null;
    }

    #endregion
}
