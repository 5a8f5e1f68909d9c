/*
 * Holds the lifecycle shared by the AR and VR controllers. PrepareExperience stores the data,
 * builds a connector that carries settings, and subscribes to the static close event. A subclass's
 * StartExperience then runs the experience. Closing the viewer calls OnViewerExited, which records
 * the meeting, saves a changed light-estimation flag and loads FilesScreen. InitializeDependencies
 * must have filled SettingsController before PrepareExperience runs.
 */
using System;
using CalraTo.MeetingsManagement;
using DependencyInjectionFramework;
using CalraTo.Exceptions;
using CalraTo.SceneManagement;
using CalraTo.SettingsManagement;

namespace CalraTo.XR.Viewer.Controllers
{
    public abstract class BaseXrController : BaseInjectingObject
    {
        public ISceneManager SceneManager;
        public IMeetingsController MeetingsController;
        public ISettingsController SettingsController;

        public XRViewerData Data { get; protected set; }

        /// <summary>
        /// Subclasses set this in StartExperience, and OnViewerExited hands it to the meeting
        /// record as the start.
        /// </summary>
        protected DateTimeOffset m_StartTime { get; set; }
        private XrViewerConnector m_XrViewerConnector;

        /// <inheritdoc/>
        public override void InitializeDependencies()
        {
            InjectDependencies<ISceneManager, IMeetingsController, ISettingsController>();
            SceneManager = Dependencies<ISceneManager>();
            MeetingsController = Dependencies<IMeetingsController>();
            SettingsController = Dependencies<ISettingsController>();
        }
        
        public virtual void PrepareExperience(XRViewerData data)
        {
            Data = data;

            m_XrViewerConnector = new XrViewerConnector();
            m_XrViewerConnector.Data = Data;
            m_XrViewerConnector.LightEstimation = SettingsController.GetSetting("light-estimation").GetBool();
            m_XrViewerConnector.AutoCloseMeetingMinutes = SettingsController.GetSetting("automaticaly-close-meetings").GetInt();

            // The event is static, so this subscription stays in place until OnViewerExited
            // removes it.
            XrViewerConnector.OnCloseXrViewer += OnViewerExited;
        }

        public abstract void StartExperience();

        protected virtual void OnViewerExited(string forcedEndTime = null)
        {
            // Unsubscribing first stops any later close from reaching this controller again.
            XrViewerConnector.OnCloseXrViewer -= OnViewerExited;

            var meetingDataController = new XrMeetingDataController(m_StartTime);
            meetingDataController.CreatePresentationMeeting(Data, forcedEndTime);

            // The connector's flag may change during the experience, and the setting is written
            // back only when it differs.
            if (m_XrViewerConnector.LightEstimation != SettingsController.GetSetting("light-estimation").GetBool())
            {
                SettingsController.UpdateSetting("light-estimation", m_XrViewerConnector.LightEstimation.ToString());
            }
            
            m_XrViewerConnector = null;
            SceneManager.LoadSceneAsync($"FilesScreen");
        }
    }
}
