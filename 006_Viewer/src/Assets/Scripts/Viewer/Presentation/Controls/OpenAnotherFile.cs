/*
 * Control that, when clicked, switches the viewer to another presentation named by Path.
 * Initialize resolves the scene and file managers and reads Path from an OpenAnotherFileComponent.
 * Click derives the current presentation's folder, asks the file manager for the target's id and
 * version, and looks for a matching local folder. If one exists, it closes the current statistics
 * and meeting, makes the target current and reloads the viewer scene behind a black fade. If no
 * file info comes back, it fades and exits the viewer.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;
using CalraTo.FileManagement.CalraToFiles.Interfaces;
using CalraTo.FileManagement.CalraToFiles.Models;
using CalraTo.SceneManagement;
using CalraTo.Shared;
using CalraTo.Utilities;
using CalraTo.Viewer.AssetControllers;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.UserInput;
using LORVALIN.Unity.Loggers;
using UnityEngine;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;

namespace CalraTo.Viewer.Presentation.Controls
{
    public class OpenAnotherFile : PresentationBehaviourControl
    {
        private ISceneManager m_SceneManager = null;
        private ICalraToFileManager m_CalraToFileManager = null;
        public string Path { get; set; }
        public override void Initialize(PresentationBehaviourComponent component)
        {
            m_SceneManager = DependencyInjectionFramework.DependencyInjectionService.GetService<ISceneManager>();
            m_CalraToFileManager = DependencyInjectionFramework.DependencyInjectionService.GetService<ICalraToFileManager>();

            if(component is OpenAnotherFileComponent)
                Path = (component as OpenAnotherFileComponent).Path;

            base.Initialize(component);
        }
        public override void Click() => Click(false);
        /// <summary>
        /// Runs as async void, so the click returns at the first await and the rest continues
        /// later.
        /// </summary>
        public override async void Click(bool autoClick)
        {

            if(string.IsNullOrEmpty(Path))
                return;

            int id = 0, version = 0;
            string presentationsPath = Common.PresentationsFolderPath;
            // Takes the part of the current presentation path after the presentations folder and
            // its separator, then drops the last two segments, which the open path rebuilds from
            // id and version. With presentations folder P and current path P/a/b/12/3_1, the
            // segments a, b, 12, 3_1 give folder a/b.
            string[] subPath = Common.CurrentPresentationPath.Substring( presentationsPath.Length+1 , Common.CurrentPresentationPath.Length-(presentationsPath.Length+1) ).Split(new char[] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder();
            for (int i = 0; i < subPath.Length-2; i++)
            {
                sb.Append( subPath[i]);
                if(i<subPath.Length-3)
                    sb.Append("/");
            }
            string folder = sb.ToString();
            string presentationName = Path;
            
            FileInfoModel model = await m_CalraToFileManager.GetFileInfoAsync(folder, presentationName);
            if (model != null)
            {
                id = model.PresentationId;
                version = model.PresentationVersion;
                CalraTo.FileManagement.CalraToFiles.Enums.FileQualities quality = model.Quality;
                bool found = false;
                string openPath = null;
                // Checks the suffixes _1 and then _0 under folder/id/version. Both are tested and
                // the last existing one wins, so _0 is used when both folders exist. If neither
                // exists, the click does nothing more.
                for (int i = 1; i >=0; i--)
                {
                    string newPresentationPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(presentationsPath,folder),id.ToString()),version.ToString()+"_"+i) ;
                    Debug.LogWarning(newPresentationPath);
                    if (Directory.Exists(newPresentationPath))
                    {
                        found = true;
                        openPath = newPresentationPath;
                    }
                }
                if(found == false)
                    return;
                // Statistics for the presentation being left are closed, and its meeting close is
                // awaited, before the current presentation is switched.
                PresentationStatisticsHandler handler = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.PresentationStatisticsHandler;
                ViewerData.MeetingStatisticManager.ClosePresentationStatistics(handler.FurtherMostVisitedSlide.ID, handler.CurrentSlideDuration, handler.PresentationDuration);
                await ViewerData.MeetingStatisticManager?.ClosePresentationMeeting();
                Common.SetCurrentPresentation(openPath,presentationName,id,version);
                AnalyticLogger.LogEvent(RenlabexcoLogger.PRESENTATION_OPEN);
                // A failure while starting the new meeting is only logged, and the scene still
                // reloads.
                try
                {
                    ViewerData.MeetingStatisticManager?.StartPresentationMeeting(Common.SelectedPresentationId, Common.SelectedPresentationVersion, Common.SelectedPresentationName);
                    ViewerData.MeetingStatisticManager?.CreatePresentationStatictic(PresentationStatisticsActionsEnum.OpenPresentation, Common.SelectedPresentationId, Common.SelectedPresentationVersion);
                }
                catch (System.Exception e)
                {
                    Debug.LogErrorFormat("[OpenAnotherFile]: Cannot open presentation. ({0})", e.Message);
                }
                // Memory is cleared and the PresentationViewer scene is reloaded inside the
                // callback passed to the black ScreenFader.FadeIn.
                ScreenFader.FadeIn(
                    async () => 
                    {
                        Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.ClearMemory();
                        await m_SceneManager.LoadSceneAsync("PresentationViewer");
                    }, Color.black,true);
            }
            else
            {
                // With no file info, the target is logged as missing and the viewer exits with the
                // current slide statistics.
                ScreenFader.FadeIn(
                    async () => 
                    {
                        Singleton<PresentationControlsBehaviour>.Instance.PresentationManager.ClearMemory();
                        Debug.LogErrorFormat("Presentation {0} does not exists.",Path);
                        PresentationStatisticsHandler handler = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.PresentationStatisticsHandler;
                        CalraToApplicationManager.ExitViewer(handler.FurtherMostVisitedSlide.ID, handler.CurrentSlideDuration, handler.PresentationDuration);
                    },  Color.black,true);
            }
        }
    }
}
