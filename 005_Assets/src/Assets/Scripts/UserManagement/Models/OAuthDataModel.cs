/*
 * OAuth token payload whose snake_case fields match the token JSON. expires has no storage of its
 * own: it reads and writes ExpiresDate, converted in both directions by extension methods from
 * Utils.
 */
using CalraTo.Utils;
using System;

namespace CalraTo.UserManagement.Models
{
    [Serializable]
    public class OAuthDataModel
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
        public int account_id;

        [NonSerialized]
        public DateTime? ExpiresDate;
        public long? expires {
            get
            {
                return ExpiresDate.GetMilisFromEpoch();
            }
            set
            {
                ExpiresDate = value.FromUnixTimeToDateTime();
            }
        }
    }
}
