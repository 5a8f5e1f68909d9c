/*
 * Switches the viewer from the current presentation to another one, chosen by name. OpenFileAsync
 * first resolves its services. It then derives the current presentation's parent folder from
 * Common.CurrentPresentationPath and asks the file manager for the target's id and version. Next
 * it looks for a matching quality folder on disk. If one exists, it closes the outgoing statistics
 * and meeting, points Common at the new presentation, starts a new meeting and statistic, and
 * reloads the viewer scene behind a black fade. If the file manager returns nothing, it fades out
 * and exits the viewer with the current slide statistics instead.
 */
using DependencyInjectionFramework;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.SceneManagement;
using CalraTo.Shared;
using CalraTo.Utilities;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Systems;
using LORVALIN.Unity.Loggers;
using System;
using System.IO;
using UnityEngine;

namespace CalraTo.Utilities
{
    /// <summary>
    /// Class that controll change presentation.
    /// 1. Close current presentation statistic and meeting
    /// 2. Open new presentation and create statistic, meeting
    /// </summary>
    public class OpenAnotherFile3D
    {
        /// <summary>
        /// The target presentation name, fixed at construction.
        /// </summary>
        public string PresentationName { get; }

        public ISceneManager m_SceneManager { get; private set; }

        public ICalraToFileManager m_CalraToFileManager { get; private set; }

        public OpenAnotherFile3D(string presentationName)
        {
            PresentationName = presentationName;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and an exception thrown after an await
        /// is not returned to them.
        /// </summary>
        public async void OpenFileAsync()
        {
            // Both services are resolved on the first call and reused on later calls.
            if (m_SceneManager == null)
            {
                m_SceneManager = DependencyInjectionService.GetService<ISceneManager>();
            }

            if (m_CalraToFileManager == null)
            {
                m_CalraToFileManager = DependencyInjectionService.GetService<ICalraToFileManager>();
            }

            // An empty name returns only after the services have been resolved.
            if (string.IsNullOrEmpty(PresentationName))
            {
                return;
            }

            int id = 0; // 3D presentation id
            int version = 0; // 3D presentation version

            string presentationsPath = Common.PresentationsFolderPath; // The presentations folder holds no company level (as OpenAnotherFile reads it)

            // Get selected presentation folder name
            string[] subpaths = Common.CurrentPresentationPath
                .Substring(presentationsPath.Length + 1, Common.CurrentPresentationPath.Length - (presentationsPath.Length + 1))
                .Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // Keeps all but the last two path levels, which drops the id and version folders. For
            // example, presentationsPath "P" and current path "P/a/b/12/3_1" give [a, b, 12, 3_1],
            // and the loop joins the first two into "a/b". The current path must begin with
            // presentationsPath plus one separator, or Substring throws.
            var folderConstructor = new System.Text.StringBuilder();
            for (int i = 0; i < subpaths.Length - 2; i++)
            {
                folderConstructor.Append(subpaths[i]);
                // A slash goes only between parts, never at the end.
                if (i < (subpaths.Length - 3))
                    folderConstructor.Append("/");
            }
            string folder = folderConstructor.ToString();

            // A null result means the file manager has no entry for this name in that folder.
            FileInfoModel result = await m_CalraToFileManager.GetFileInfoAsync(folder, PresentationName);
            if (result != null)
            {
                id = result.PresentationId;
                version = result.PresentationVersion;
                CalraTo.FileManagement.CalraToFiles.Enums.FileQualities quality = result.Quality;

                bool hasPresentation = false;
                string openPath = null;
                // Find the presentation's path for open
                for (int qualityIndex = 1; qualityIndex >= 0; qualityIndex--)
                {
                    // Tries quality 1 and then quality 0. A later match overwrites openPath, so
                    // when both folders exist the quality 0 folder is opened. Example:
                    // "P/a/b/12/3_0".
                    string presentationPath = Path.Combine(Path.Combine(Path.Combine(presentationsPath, folder), id.ToString()), version.ToString() + "_" + qualityIndex.ToString());
                    Debug.LogWarning(presentationPath);
                    if (Directory.Exists(presentationPath))
                    {
                        hasPresentation = true;
                        openPath = presentationPath;
                    }
                }

                // If not exists - return (the current presentation stays open with its meeting)
                if (!hasPresentation)
                    return;     

                // Close current presetation statistic and meeting
                PresentationStatisticsHandler lastActiveHandler = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.PresentationStatisticsHandler;
                // Closing must happen before Common is updated, so the furthest slide ID and the
                // durations still describe the outgoing presentation.
                ViewerData.MeetingStatisticManager.ClosePresentationStatistics(lastActiveHandler.FurtherMostVisitedSlide.ID,
                        lastActiveHandler.CurrentSlideDuration,
                        lastActiveHandler.PresentationDuration);
                // Awaited so the old meeting is fully closed before the new presentation becomes
                // current.
                await ViewerData.MeetingStatisticManager.ClosePresentationMeeting();

                // Set current presentationName and path for open
                Common.SetCurrentPresentation(openPath, PresentationName, id, version);

                // Logged after Common has switched to the new presentation.
                AnalyticLogger.LogEvent(JalbetoLogger.PRESENTATION_OPEN);

                // Start presentation meeting
                try
                {
                    // Both calls read the ids and name that Common now holds. A failure here is
                    // only logged, and the scene reload below still runs.
                    ViewerData.MeetingStatisticManager?.StartPresentationMeeting(
                        Common.SelectedPresentationId,
                        Common.SelectedPresentationVersion,
                        Common.SelectedPresentationName);

                    ViewerData.MeetingStatisticManager?.CreatePresentationStatictic(
                            PresentationStatisticsActionsEnum.OpenPresentation,
                            Common.SelectedPresentationId,
                            Common.SelectedPresentationVersion,
                            1);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("[OpenAnotherFile]: Cannot open presentation. ({0})", ex.Message);
                }

                // Inside the fade callback: bundles are unloaded together with their loaded
                // objects, then unused assets are released and the presentation memory is cleared.
                // Only after that is the PresentationViewer scene loaded.
                ScreenFader.FadeIn(async () =>
                {
                    // Release UnityObject resources
                    AssetBundle.UnloadAllAssetBundles(true);    // This member releases the memory from AssetBundle image
                    await Resources.UnloadUnusedAssets();       // This will release remaining cached memory

                    Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.ClearMemory();
                    await m_SceneManager.LoadSceneAsync("PresentationViewer");
                }, Color.black, true);
            }
            else
            {
                ScreenFader.FadeIn(async () =>
                {
                    Debug.LogErrorFormat("Presentation {0} does not exists.", PresentationName);
                    // Back to the files as the viewer's close goes: its meeting closed and handed to the meeting
                    PresentationStatisticsHandler lastActiveHandler = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.PresentationStatisticsHandler;
                    // Takes the same exit path as closing the viewer and passes the current
                    // furthest slide and durations.
                    CalraToApplicationManager.ExitViewer(lastActiveHandler.FurtherMostVisitedSlide.ID, lastActiveHandler.CurrentSlideDuration, lastActiveHandler.PresentationDuration);
                }, Color.black, true);
            }
        }
    }
}
