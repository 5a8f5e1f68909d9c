/*
 * Json.NET models for the Pipedrive response envelope: a success flag, optional error text, the
 * payload of type T, and pagination details under additional data.
 */
using Newtonsoft.Json;
using CalraTo.Crm.Pipedrive;

namespace CalraTo.Crm.Pipedrive
{
    public class PipedriveResponse<T>

    {
        /// <summary>
        /// This property has no NullValueHandling, so a missing success key leaves false, which the
        /// provider controller treats as a failed response.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("additional_data", NullValueHandling = NullValueHandling.Ignore)]
        public AdditionalData AdditionalData { get; set; }

        [JsonProperty("related_objects", NullValueHandling = NullValueHandling.Ignore)]
        public object RelatedObjects { get; set; }
    }
}

namespace CalraTo.Crm.Pipedrive
{
    public class AdditionalData
    {
        [JsonProperty("pagination")]
        public PaginationInfo Pagination { get; set; }
    }
}

namespace CalraTo.Crm.Pipedrive
{
    public class PaginationInfo
    {
        [JsonProperty("start")]
        public long Start { get; set; }

        [JsonProperty("limit")]
        public long Limit { get; set; }

        [JsonProperty("more_items_in_collection")]
        public bool MoreItemsInCollection { get; set; }

        /// <summary>
        /// Nullable, so a missing next page offset stays null rather than 0.
        /// </summary>
        [JsonProperty("next_start")]
        public long? NextStart { get; set; }
    }
}
