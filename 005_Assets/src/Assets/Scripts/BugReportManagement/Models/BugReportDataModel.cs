/*
 * Data holder for a bug report's IDs, content version and slide, device, app version and
 * description. The nullable fields may be absent.
 */
namespace CalraTo.BugReportManagement.Models
{
    public class BugReportDataModel
    {
        public string Id { get; set; }
        public long? IdContentMetadata { get; set; }
        public int? ContentVersion { get; set; }
        public int? SlideNumber { get; set; }
        public int IdDevice { get; set; }
        public int AppVersionCode { get; set; }
        public string AppVersion { get; set; }
        public string Description { get; set; }

    }
}
