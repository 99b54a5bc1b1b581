using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Keysight.N8844A
{
    /// <summary>
    /// Provides configuration associated with the <c>constellation</c> measurement definition <c>measurementType</c>.
    /// Optional.  Without this configuration, any centers can be uploaded.
    /// When provided, the valid centers for the measurement are defined.
    /// </summary>
    public class ConstellationConfiguration : BaseMeasurementConfiguration<ConstellationConfiguration>
    {
        /// <summary>
        /// Gets or Sets Centers
        /// </summary>
        public List<ConstellationCenter> Centers { get; set; }

        /// <summary>
        /// Gets or Sets ValidDistance
        /// </summary>
        [JsonProperty("validDistance", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double ValidDistance { get; set; }
    }

    /// <summary>
    /// Represents a point that can be in a constellation and its symbol to use when rendering it.
    /// </summary>
    public class ConstellationCenter
    {
        /// <summary>
        /// Gets or Sets X
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or Sets Y
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or Sets Index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or Sets Symbol
        /// </summary>
        public string Symbol { get; set; }
    }
}
