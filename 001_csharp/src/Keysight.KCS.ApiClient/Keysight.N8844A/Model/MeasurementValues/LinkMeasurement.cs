/*
 * Internal measurement value holding a name and an href, serialized under those JSON keys through
 * BaseMeasurementValue.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    internal class LinkMeasurement : BaseMeasurementValue<LinkMeasurement>
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
    }
}
