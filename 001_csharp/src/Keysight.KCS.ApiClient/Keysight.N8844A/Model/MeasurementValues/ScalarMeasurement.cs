using Newtonsoft.Json;

namespace Keysight.N8844A
{
    /// <summary>
    /// A single value, like a measurement, that is gathered at a point in time.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ScalarMeasurement : BaseMeasurementValue<ScalarMeasurement>
    {
        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double Value { get; set; }
    }
}
