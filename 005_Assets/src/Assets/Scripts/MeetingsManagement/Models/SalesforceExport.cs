/*
 * Table named "SalesforceExport"; all of its columns come from CrmExportTable.
 */
namespace CalraTo.MeetingsManagement.Models
{
	using Data.Attributes;

	[CalraToDbTable(nameof(SalesforceExport))]
	public class SalesforceExport : CrmExportTable
	{
	}
}
