/*
 * Sends a bug report that carries a user-written description.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.BugReportManagement
{
    public interface IBugReportController
    {
        Task SendBugReportAsync(string description);
    }
}
