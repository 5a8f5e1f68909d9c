/*
 * Device entry held in the app settings; ID stays null until assigned.
 */
namespace CalraTo.App.Models
{
	public class DeviceDataModel
	{
		public int? ID { get; set; }

		public string NotificationToken { get; set; }
	}
}
