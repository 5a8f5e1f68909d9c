/*
 * Plain model of one Salesforce event, with nested types for the creator and the related contact.
 * Unlike the Pipedrive model, it carries no JSON attributes.
 */
namespace CalraTo.Crm.Salesforce
{
    public class SalesforceActivity
    {
        public string Id { get; set; }
        /// <summary>
        /// Start and end stay strings. The Salesforce controller parses them with
        /// Convert.ToDateTime.
        /// </summary>
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string NextSteps { get; set; }
        public string Results { get; set; }
        public bool IsAllDayEvent { get; set; }
        public CreatedByType CreatedBy { get; set; }
        /// <summary>
        /// When present, its Id is stored in the CRM export data under "WhoId".
        /// </summary>
        public WhoType Who { get; set; }
        public string WhatId { get; set; }
        public string Location { get; set; }
        public bool? Calrato_Meeting__c { get; set; }

        public class CreatedByType
        {
            public string Name { get; set; }
        }

        public class WhoType
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
        }
    
    }
}
