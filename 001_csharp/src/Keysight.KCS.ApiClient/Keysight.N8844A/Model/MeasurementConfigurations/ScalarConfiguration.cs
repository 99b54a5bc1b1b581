using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Parent class for JSON parsable measurement configurations.
    /// </summary>
    public class BaseMeasurementConfiguration<T> : IMeasurementConfiguration
    {
        /// <summary>
        /// Serializes the runtime type, not T. Classes marked OptIn contribute only members with
        /// JsonProperty. Other subclasses contribute every public member under its declared name.
        /// </summary>
        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }

        /// <summary>
        /// jObject must not be null. Fields absent from the JSON keep their defaults, so limits
        /// left out stay null.
        /// </summary>
        public static T FromJObject(JObject jObject)
        {
            return jObject.ToObject<T>();
        }
    }

    /// <summary>
    /// Provides limits and a unit to the <c>scalar</c> measurement type. 
    /// When this configuration is present and the dataset's constraints are enabled,
    /// scalar measurements that are found outside of the limits will be rejected.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ScalarConfiguration : BaseMeasurementConfiguration<ScalarConfiguration>
    {
        /// <summary>
        /// Gets or Sets LowerLimit
        /// </summary>
        [JsonProperty("lowerLimit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double? LowerLimit;

        /// <summary>
        /// Gets or Sets UpperLimit
        /// </summary>
        [JsonProperty("upperLimit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double? UpperLimit;

        /// <summary>
        /// Gets or Sets Units
        /// </summary>
        [JsonProperty("units", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Units;
    }
}
