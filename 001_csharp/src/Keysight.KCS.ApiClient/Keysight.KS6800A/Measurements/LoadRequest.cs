/*
 * Request body naming a dataset, the fields to load and an optional filter. It is posted by
 * CheckMeasurementsAsync and is the base of SplitRequest.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Keysight.KS6800A
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LoadRequest
    {
        [JsonProperty("datasetName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string DatasetName { get; set; }

        /// <summary>
        /// Include writes a null list as "fieldsToLoad": null instead of omitting it.
        /// </summary>
        [JsonProperty("fieldsToLoad", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public List<string> FieldsToLoad { get; set; }

        [JsonProperty("globalFilter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject GlobalFilter { get; set; }
    }
}
