/*
 * Stores a meeting's CRM export as a flat SQLite row and converts it into the JSON-facing
 * CrmExport. The row keeps each CRM id in its own column. ToCrmExport copies EventId into Id and
 * packs WhatId and WhoId into the Data dictionary, carrying Provider and Completed across
 * unchanged.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using System;
	using System.Collections.Generic;
	using Data.Attributes;
	using Newtonsoft.Json;
	using SQLite;

	[CalraToDbTable(nameof(CrmExportTable))]
	public class CrmExportTable
	{
		[JsonIgnore] [PrimaryKey] [AutoIncrement]
		public int LocalDbId { get; set; }
		[JsonIgnore] public int MeetingLocalDbId { get; set; }
		[JsonIgnore] public int MeetingId { get; set; }
		public string EventId { get; set; }
		public string WhatId { get; set; }
		public string WhoId { get; set; }
		[JsonIgnore] public bool Completed { get; set; }
		[JsonIgnore] public string Provider { get; set; }
	}

	public static class CrmExportTableExtensions
	{
		/// <summary>
		/// A null row maps to null, so callers can pass a missing lookup result straight through.
		/// </summary>
		public static CrmExport ToCrmExport(this CrmExportTable table)
		{
			if (table == null)
			{
				return null;
			}
			
			var crmExport = new CrmExport
			{
				Completed = table.Completed,
				Id = table.EventId,
				Provider = table.Provider,
				Data = new Dictionary<string, object>()
			};
			
			// Null or empty ids get no key, so Data holds zero, one or both entries; with only
			// WhoId set, Data contains just "WhoId".
			if (!String.IsNullOrEmpty(table.WhatId))
			{
				crmExport.Data.Add("WhatId", table.WhatId);
			}
			if (!String.IsNullOrEmpty(table.WhoId))
			{
				crmExport.Data.Add("WhoId", table.WhoId);
			}

			return crmExport;
		}
	}
}
