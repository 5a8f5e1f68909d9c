/*
 * Hands a string dictionary of meeting data to the implementer.
 */
using System.Collections.Generic;

namespace CalraTo.Shared
{
    public interface IMeetingDataManager
    {
        void AddDictionaryData(Dictionary<string, string> data);
    }
}
