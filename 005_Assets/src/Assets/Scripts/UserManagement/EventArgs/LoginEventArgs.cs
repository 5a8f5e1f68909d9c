/*
 * Carries the username, password and keep-me-logged-in choice from the login form to the login
 * event's handlers. The values are fixed when the object is built.
 */
using System;

namespace CalraTo.UserManagement.EventArgs {
    public class LoginEventArgs : System.EventArgs {
        public LoginEventArgs(string username, string password, bool keepMe) {
            Username = username;
            Password = password;
            KeepMe = keepMe;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public bool KeepMe { get; private set; }
    }
}
