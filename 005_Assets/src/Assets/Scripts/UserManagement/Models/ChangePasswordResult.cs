/*
 * Outcomes of a password change attempt, with NO_REASON as the default 0.
 */
using UnityEngine;

namespace CalraTo.UserManagement.Models
{
    public enum ChangePasswordResult
    {
        NO_REASON,
        SUCESS,
        WRONG_OLD_PASS,
        WRONG_NEW_PASS,
        SERVER_ERROR
    }
}
