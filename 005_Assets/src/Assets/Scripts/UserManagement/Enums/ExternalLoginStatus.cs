/*
 * Outcome of an external provider login: success or failure.
 */
namespace CalraTo.UserManagement.Enums
{
	public enum ExternalLoginStatus
	{		
		SUCCESS,		
		FAILED	
	}
}
