/*
 * Holds the file name of one piece of content.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using System;

	public class ContentMetadataInfo
	{
		public String Filename { get; set; }
    }
}
