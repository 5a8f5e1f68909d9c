/*
 * Plain data record of one CRM export linked to a meeting by IdMeeting, with the CRM name, key,
 * entity type, related identifiers and creation time in UTC.
 */
using System;

public class CrmExportModel
{
    public int IdMeeting { get; set; }
    public string Crm { get; set; }
    public string CrmKey { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string CrmEntityType { get; set; }
    public string EventId { get; set; }
    public string WhatId { get; set; }
    public string WhoId { get; set; }
}
