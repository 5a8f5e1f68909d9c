/*
 * Report details saved as BugReport.json, filled from the user's description, login data, device
 * data and the running app version.
 */
using CalraTo.UserManagement.Models;
using UnityEngine;
using CalraTo.App.Models;

namespace CalraTo.BugReportManagement.Models
{
    public class BugReportInformation
    {
        public string Company { get; set; }

        public string Login { get; set; }

        public int UserID { get; set; }

        public int? DeviceID { get; set; }

        public string PresentationName { get; set; }

        public int? PresentationID { get; set; }

        public int? PresentationVersion { get; set; }

        public int? Slide { get; set; }

        public int AppVersionCode { get; set; }

        public string AppVersion { get; set; }

        public string BugDescription { get; set; }

        /// <summary>
        /// Null login or device data leaves those fields at their defaults (null or 0). The
        /// constructor does not set the presentation fields, Slide or AppVersionCode.
        /// </summary>
        public BugReportInformation(string description, LoginDataModel loginData, DeviceDataModel deviceData, string ActualScene)
        {
            BugDescription = description;
            if(loginData != null)
            {
                Company = loginData.CompanyName;
                Login = loginData.UserName;
                UserID = loginData.ID;
            }
            if(deviceData != null)
            {
                DeviceID = deviceData.ID;
            }
            AppVersion = Application.version;
        }
    }
}
