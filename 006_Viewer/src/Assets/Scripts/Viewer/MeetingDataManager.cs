using CalraTo.Shared;
using System.Collections.Generic;

namespace CalraTo.Viewer
{
    /// <summary>
    /// Stores the meeting's key–value data; AddDictionaryData replaces the reference instead of
    /// merging.
    /// </summary>
    public class MeetingDataManager : IMeetingDataManager
    {
        public Dictionary<string, string> MeetingData = null;

        public void AddDictionaryData(Dictionary<string, string> data)
        {
            MeetingData = data;
        }

    }
}
