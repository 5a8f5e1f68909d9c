/*
 * Pairs a login string with a numeric user ID in the settings' Users list.
 */
namespace CalraTo.App.Models
{
	public class UserIdModel
	{
		public string Login { get; set; }
		public int ID { get; set; }
	}
}
