/*
 * Server reply to a password change: a message, a success flag, and ModelState, which maps string
 * keys to lists of messages.
 */
using System.Collections.Generic;

namespace CalraTo.Assets.Scripts.UserManagement.Models
{
    public class ChangePasswordServerResponseModel
    {
        public string Message { get; set; }
        public bool IsSuccess { get; set; }
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> ModelState { get; set; }
    }

}
