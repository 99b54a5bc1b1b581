/*
 * Summary request and response shapes. A request names a summary type and a SplitRequest, whose
 * items each carry a filter. The response holds one global summary plus per-item summaries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.KS6800A
{
    public class SummaryRequest
    {
        /// <summary>
        /// Always also applies when serializing, so a null SummaryType or DataToSummarize throws.
        /// </summary>
        [JsonProperty("summaryType", Required = Required.Always)]
        public string SummaryType { get; set; }

        [JsonProperty("summaryOptions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject SummaryOptions { get; set; }

        [JsonProperty("dataToSummarize", Required = Required.Always)]
        public SplitRequest DataToSummarize { get; set; }
    }

    /// <summary>
    /// Inherits datasetName, fieldsToLoad and globalFilter, and adds the per-item filters.
    /// </summary>
    public class SplitRequest : LoadRequest
    {
        [JsonProperty("items", Required = Required.Always)]
        public System.Collections.Generic.List<SplitRequestItem> Items { get; set; }
    }

    public class SplitRequestItem
    {
        [JsonProperty("filter", Required = Required.Always)]
        public JObject Filter  { get; set; }
    }
        
    /// <summary>
    /// Without attributes, Json.NET matches response properties by name, ignoring case.
    /// </summary>
    public class SummaryResponse
    {
        public string SummaryType { get; set; }
        public JObject GlobalSummary { get; set; }
        public JArray ItemSummaries { get; set; }
    }
}
