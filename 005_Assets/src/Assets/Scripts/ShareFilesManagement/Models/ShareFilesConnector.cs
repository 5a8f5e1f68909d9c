/*
 * Holds state between screens: one pending SharedContent plus the texts of a meeting window, kept
 * until they are cleared or replaced.
 */
namespace CalraTo.ShareFilesManagement.Models
{
    public class ShareFilesConnector
    {
        private SharedContent m_SharedContent;

        private string m_MeetingTitle;
        private string m_MeetingDescription;
        private string m_MeetingNextSteps;
        private string m_MeetingResults;
        
        public void InsertShareFilesData(SharedContent data)
        {
            m_SharedContent = data;
        }

        public SharedContent GetSharedContent()
        {
            return m_SharedContent;
        }

        /// <summary>
        /// Every argument defaults to empty, so a call that leaves out a field clears that field.
        /// </summary>
        public void InsertMeetingWindowInfo(string title = "", string description = "", string nextSteps = "",
            string results = "")
        {
            m_MeetingTitle = title;
            m_MeetingDescription = description;
            m_MeetingResults = results;
            m_MeetingNextSteps = nextSteps;
        }

        /// <summary>
        /// Fields never inserted come back null, while after Clear they come back as empty strings.
        /// </summary>
        public void GetMeetingWindowInfo(out string title, out string description, out string nextSteps,
            out string results)
        {
            title = m_MeetingTitle;
            description = m_MeetingDescription;
            nextSteps = m_MeetingNextSteps;
            results = m_MeetingResults;
        }

        public void Clear()
        {
            m_SharedContent = null;
            m_MeetingTitle = "";
            m_MeetingDescription = "";
            m_MeetingResults = "";
            m_MeetingNextSteps = "";
        }

        /// <summary>
        /// Drops only the pending content and keeps the meeting texts, unlike Clear.
        /// </summary>
        public void ClearSharedContent()
        {
            m_SharedContent = null;
        }
    }
}
