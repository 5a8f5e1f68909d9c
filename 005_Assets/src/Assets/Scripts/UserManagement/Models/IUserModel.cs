/*
 * Stored user shape: LocalUserId is the SQLite auto-increment key, LoginData is not stored as a
 * column, and tokens sit alongside their expiry.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace CalraTo.UserManagement.Models
{
    public interface IUserModel
	{
        [JsonIgnore]
        [PrimaryKey][AutoIncrement]
        int LocalUserId { get; set; }
        int LoginDataId { get; set; }

        [Ignore]LoginDataModel LoginData { get; set; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime Expired { get; set; }
    }
}
