/*
 * Extends Meeting with a list of CRM export records; the list isn't initialized here and may be
 * null.
 */
using CalraTo.MeetingsManagement.Models;
using System.Collections.Generic;

public class ExternalMeeting : Meeting
{
    public List<CrmExportModel> Exports;
}
