/*
 * Server request model for a password change: account id, current password and new password.
 */
namespace CalraTo.Assets.Scripts.UserManagement.Models
{
    public class ChangePasswordServerModel
    {
        public int IdAccount { get; set; }
        public string OldPassword { get; set; }
        public string Password { get; set; }
    }
}
