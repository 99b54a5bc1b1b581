using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Provides units configuration associated with the <c>eye</c> measurement definition <c>measurementType</c>.
    /// </summary>
    public class EyeConfiguration: BaseMeasurementConfiguration<EyeConfiguration>
    {
        /// <summary>
        /// Gets or Sets XUnits
        /// </summary>
        [JsonProperty("xUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string XUnits;

        /// <summary>
        /// Gets or Sets YUnits
        /// </summary>
        [JsonProperty("yUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string YUnits;

    }
}
