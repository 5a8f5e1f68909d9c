/*
 * A location type with no members.
 */
namespace CalraTo.LocationManagement.Models
{
	public class LocationDto
	{
	}
}
