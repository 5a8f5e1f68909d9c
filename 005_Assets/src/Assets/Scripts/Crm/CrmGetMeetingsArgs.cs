/*
 * Carries the input for a CRM meeting import. The Pipedrive controller reads PipedriveResponse and
 * the Salesforce controller reads SalesforceMeetings.
 */
using System.Collections.Generic;
using CalraTo.Crm.Pipedrive;
using CalraTo.Crm.Salesforce;

namespace CalraTo.Crm
{
    public class CrmGetMeetingsArgs : System.EventArgs
    {
        public int Top { get; set; }
        public int Skip { get; set; }
        public List<SalesforceActivity> SalesforceMeetings { get; set; }
        public PipedriveResponse<List<PipedriveActivity>> PipedriveResponse { get; set; }
        public string Provider { get; set; }
    }
}
