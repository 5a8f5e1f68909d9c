/*
 * Converts a list of Salesforce events into Meeting objects for the active user and merges each
 * with the matching stored meeting, in the same way as the Pipedrive controller. Each event's
 * CrmExport keeps the related contact and WhatId in its Data dictionary, and the event's next
 * steps and results are copied onto the meeting. Stored meetings are looked up one at a time by
 * owner id and the event's Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.Crm.Salesforce;
using CalraTo.Data;
using CalraTo.MeetingsManagement.Models;
using CalraTo.UserManagement;
using UnityEngine;

namespace CalraTo.Crm.Salesforce
{
    public class SalesforceProviderController : BaseProviderController
    {
        private IUserManager m_UserManager;
        private CalraToDbContext m_DbContext;

        public override void InitializeDependencies()
        {
            InjectDependencies<IUserManager, CalraToDbContext>();

            m_UserManager = Dependencies<IUserManager>();
            m_DbContext = Dependencies<CalraToDbContext>();
        }

        public override async Task<List<Meeting>> GetCrmMeetingsAsync(CrmGetMeetingsArgs args)
        {
            List<SalesforceActivity> calendarData = args.SalesforceMeetings;
            List<Meeting> meetings = new List<Meeting>();
            DateTime oldestMeetingDate = DateTime.Now;

            // SalesforceMeetings must not be null, since the loop reads it directly. An empty list
            // gives an empty result.
            foreach (SalesforceActivity meeting in calendarData)
            {
                // Convert.ToDateTime parses with the current culture. It returns DateTime.MinValue
                // for a null string and throws FormatException on unparseable text. A string with
                // a zone designator, such as a trailing Z, parses to Local kind, so Start and
                // StartLocal then describe the same instant.
                DateTime start = Convert.ToDateTime(meeting.StartDateTime);
                DateTime end = Convert.ToDateTime(meeting.EndDateTime);

                CrmExport crmExport = new CrmExport()
                {
                    Provider = "Salesforce",
                    Id = meeting.Id,
                    Data = new System.Collections.Generic.Dictionary<string, object>()
                };
                // The WhoId entry is added whenever Who exists, even if its Id is null. The WhatId
                // entry is added only when WhatId has text.
                if (meeting.Who != null)
                {
                    crmExport.Data.Add("WhoId", meeting.Who.Id);
                }

                if (!string.IsNullOrEmpty(meeting.WhatId))
                {
                    crmExport.Data.Add(nameof(meeting.WhatId), meeting.WhatId);
                }

                int idOwner = 0;
                if (m_UserManager.ActiveUser != null)
                {
                    idOwner = m_UserManager.ActiveUser.LoginDataId;
                }

                if (idOwner == 0)
                {
                    Debug.LogError("Z nejakeho duvodu nejde ziskat id uzivatele");
                }

                // Id is left at its Meeting default here. Only a stored match supplies one.
                Meeting salesforceMeeting = new Meeting()
                {
                    Title = meeting.Subject,
                    Description = meeting.Description,
                    Start = new DateTimeOffset(start),
                    StartLocal = start.ToLocalTime(),
                    End = new DateTimeOffset(end),
                    EndLocal = end.ToLocalTime(),
                    IdOwner = idOwner,
                    CrmExport = crmExport,
                    CrmEventId = crmExport.Id,
                    Synced = false,
                    NextSteps = meeting.NextSteps,
                    Results = meeting.Results
                };

                Meeting newMeeting = salesforceMeeting;
                
                Meeting oldMeeting = await m_DbContext.GetCrmMeetingAsync(idOwner, salesforceMeeting.CrmEventId);
                // A stored match replaces the CrmExport built above, so the WhoId and WhatId
                // entries gathered for this event give way to the stored data.
                if(oldMeeting != null)
                {
                    newMeeting.Id = oldMeeting.Id;
                    newMeeting.LocalDbId = oldMeeting.LocalDbId;
                    newMeeting.CrmExport = oldMeeting.CrmExport;
                    newMeeting.PresentationMeetings = oldMeeting.PresentationMeetings;
                    newMeeting.ClientId = oldMeeting.ClientId;
                    if (oldMeeting.CrmExport.Completed)
                    {
                        newMeeting.Start = oldMeeting.Start;
                        newMeeting.StartLocal = oldMeeting.StartLocal;
                        newMeeting.EndLocal = oldMeeting.EndLocal;
                        newMeeting.End = oldMeeting.End;
                        newMeeting.Title = string.IsNullOrEmpty(oldMeeting.Title) ? salesforceMeeting.Title : oldMeeting.Title;
                        newMeeting.Description = string.IsNullOrEmpty(oldMeeting.Description) ? salesforceMeeting.Description : oldMeeting.Description;
                    }
                }

                meetings.Add(newMeeting);
                if(oldestMeetingDate > newMeeting.StartLocal)
                {
                    oldestMeetingDate = newMeeting.StartLocal;
                }
            }

            return meetings;

        }
    }
}
