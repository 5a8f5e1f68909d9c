// Stand-in for the LORVALIN library's loggers (LORVALIN.Unity.Loggers): analytics events go to the log; the event names
// the viewer sends, one set under both of the names it uses.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVALIN.Unity.Loggers
{
    public static class AnalyticLogger
    {
        public static void LogEvent(string eventName) => LogEvent(eventName, null);

        public static void LogEvent(string eventName, Dictionary<string, object> parameters) =>
            Debug.Log($"[Analytics] {eventName}" + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => $"{p.Key}={p.Value}"))));
    }

    public class JalbetoLogger
    {
        public const string PRESENTATION_OPEN = "presentation-open";
        public const string PRESENTATION_PAGE = "presentation-page";
        public const string PRESENTATION_LAST_SLIDE = "presentation-last-slide";
    }

    public class RenlabexcoLogger : JalbetoLogger { }
}
