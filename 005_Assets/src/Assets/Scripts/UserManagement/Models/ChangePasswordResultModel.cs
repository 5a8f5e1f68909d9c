/*
 * Immutable outcome of a password change: a result code and a message, both set only by the
 * constructor, which defaults to NO_REASON and an empty message. Sucess is true only for SUCESS.
 */
namespace CalraTo.UserManagement.Models
{
    public class ChangePasswordResultModel
    {
        public ChangePasswordResultModel(ChangePasswordResult result = ChangePasswordResult.NO_REASON, string message = "") {
            this.Result = result;
            this.Message = message;
        }
        public bool Sucess { get {
                return Result == ChangePasswordResult.SUCESS;
            } }

        public ChangePasswordResult Result {
            get;
        }
        public string Message {
            get;
        }
    }
}
