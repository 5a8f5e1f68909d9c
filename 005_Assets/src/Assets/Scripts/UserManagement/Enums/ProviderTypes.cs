/*
 * External login providers that can be chosen for a login.
 */
namespace CalraTo.UserManagement.Enums
{
	public enum ProviderTypes
	{
		SALESFORCE,		
		PIPEDRIVE
	}
}
