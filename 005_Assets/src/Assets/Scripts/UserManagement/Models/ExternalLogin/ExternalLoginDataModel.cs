/*
 * Holds the outcome of a login through an external provider: status, provider, failure reason,
 * token pair and token lifetime.
 */
using CalraTo.UserManagement.Enums;

namespace CalraTo.UserManagement.Models.ExternalLogin
{
    public class ExternalLoginDataModel
    {
        public ExternalLoginStatus LoginStatus;
        public string Provider { get; set; }
        public string Reason { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }
}
