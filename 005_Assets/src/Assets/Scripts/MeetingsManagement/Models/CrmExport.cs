/*
 * Carries one CRM export: provider name, event id, a keyed data bag, and a Completed flag that
 * JSON skips.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class CrmExport
	{
		public string Provider { get; set; }
		public string Id { get; set; }
		public Dictionary<string, object> Data { get; set; }
		[JsonIgnore] public bool Completed { get; set; }
	}
}
