/*
 * Abstract base for CRM provider controllers, each of which converts the provider data carried in
 * CrmGetMeetingsArgs into Meeting objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DependencyInjectionFramework;
using CalraTo.MeetingsManagement.Models;

namespace CalraTo.Crm
{
    public abstract class BaseProviderController : BaseInjectingObject
    {
        public abstract Task<List<Meeting>> GetCrmMeetingsAsync(CrmGetMeetingsArgs args);
    }
}
