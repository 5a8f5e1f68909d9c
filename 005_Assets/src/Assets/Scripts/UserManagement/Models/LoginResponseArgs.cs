/*
 * Outcome of a login attempt, passed to the login success and error handlers.
 */
namespace CalraTo.UserManagement.Models {
    public class LoginResponseArgs {
        public string ErrorMessage { get; set; }
        public bool SuccesfullyLoggedIn { get; set; }
    }
}
