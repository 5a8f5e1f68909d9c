/*
 * Converts a Pipedrive activities response into Meeting objects for the active user, merging each
 * with the matching meeting already stored locally. For every activity it builds start and end
 * times from the due fields and creates a CrmExport record. It then looks up a stored meeting by
 * owner id and CRM event id and carries over that meeting's local identity. The lookups run one at
 * a time in list order. The user manager and database context come from InitializeDependencies,
 * which must run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.Crm.Pipedrive;
using CalraTo.Data;
using CalraTo.MeetingsManagement.Models;
using CalraTo.UserManagement;
using CalraTo.Utils;
using UnityEngine;

namespace CalraTo.Crm.Pipedrive
{
    public class PipedriveProviderController : BaseProviderController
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
            PipedriveResponse<List<PipedriveActivity>> calendarData = args.PipedriveResponse;
            List<Meeting> meetings = new List<Meeting>();
            // An unsuccessful response returns null rather than a list, and so does a successful
            // one without data. An empty data list returns an empty list.
            if (calendarData.Success)
            {
                
                if (calendarData.Data == null)
                {
                    Debug.LogWarning("Pipedrive data are empty!!");
                    return null;
                }

                DateTime oldestMeetingDate = DateTime.Now;
                foreach (PipedriveActivity meeting in calendarData.Data)
                {
                    DateTime date = DateTimeUtils.ParseDateTime(meeting.DueDate);
                    DateTime time = DateTimeUtils.ParseDateTime(meeting.DueTime);
                    // The combined value has Unspecified kind, which the DateTimeOffset
                    // constructor treats as local time and ToLocalTime treats as UTC. In a UTC+2
                    // zone, a 10:00 due time gives Start 10:00+02:00 but StartLocal 12:00.
                    DateTime start = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
                    DateTime end = start + TimeSpan.FromHours(1);
                    if (DateTime.TryParseExact(meeting.Duration, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime duration))
                    {
                        // Adds the parsed duration's time of day to the due time and keeps only
                        // the resulting clock time on the due date. For example, 14:30 plus
                        // "01:15" ends at 15:45.
                        DateTime fixedEnd = time + duration.TimeOfDay;
                        end = new DateTime(date.Year, date.Month, date.Day, fixedEnd.Hour, fixedEnd.Minute, fixedEnd.Second);
                    }

                    CrmExport crmExport = new CrmExport()
                    {
                        Provider = "Pipedrive",
                        Id = meeting.Id.GetValueOrDefault().ToString(),
                        Completed = meeting.Done ?? false
                    };

                    // Without an active user the owner id stays 0. The error is logged, but the
                    // meeting is still built and looked up with owner 0.
                    int idOwner = 0;
                    if (m_UserManager.ActiveUser != null)
                    {
                        idOwner = m_UserManager.ActiveUser.LoginDataId;
                    }

                    if (idOwner == 0)
                    {
                        Debug.LogError("Z nejakeho duvodu nejde ziskat id uzivatele");
                    }

                    Meeting pipedriveMeeting = new Meeting()
                    {
                        Id = meeting.Id.GetValueOrDefault(),
                        Title = meeting.Subject,
                        Description = meeting.Note,
                        Start = new DateTimeOffset(start),
                        StartLocal = start.ToLocalTime(),
                        End = new DateTimeOffset(end),
                        EndLocal = end.ToLocalTime(),
                        IdOwner = idOwner,
                        CrmExport = crmExport,
                        CrmEventId = crmExport.Id
                    };

                    Meeting newMeeting = pipedriveMeeting;
                    Meeting oldMeeting = await m_DbContext.GetCrmMeetingAsync(idOwner, pipedriveMeeting.CrmEventId);
                    // newMeeting and pipedriveMeeting are the same object. A stored match keeps
                    // its id, local row id, CRM export, presentation meetings and client, so the
                    // fresh Done value is replaced by the stored Completed flag, and the stored
                    // CrmExport must not be null. A completed stored meeting also keeps its times
                    // and any non-empty title or description.
                    if (oldMeeting != null)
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
                            newMeeting.Title = string.IsNullOrEmpty(oldMeeting.Title) ? pipedriveMeeting.Title : oldMeeting.Title;
                            newMeeting.Description = string.IsNullOrEmpty(oldMeeting.Description) ? pipedriveMeeting.Description : oldMeeting.Description;
                        }
                    }

                    meetings.Add(newMeeting);
                    if (oldestMeetingDate > newMeeting.StartLocal)
                    {
                        oldestMeetingDate = newMeeting.StartLocal;
                    }
                }
            }
            else
            {
                Debug.LogWarning("Pipedrive response not succeeded!");
                return null;
            }

            return meetings;

        }
    }
}
