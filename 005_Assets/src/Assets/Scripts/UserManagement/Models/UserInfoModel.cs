/*
 * Server user profile that LoginDataModel copies from. Roles holds names matched against
 * LoginDataModel.Roles, and ClaimTypes holds provider claims.
 */
using System.Collections.Generic;

namespace CalraTo.UserManagement.Models
{
    public class UserInfoModel
    {
        public int Id { get; set; }
        public string IdUser { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public CompanyModel Company { get; set; }
        public List<string> Roles { get; set; }
        public List<string> ClaimTypes { get; set; }
    }
}
