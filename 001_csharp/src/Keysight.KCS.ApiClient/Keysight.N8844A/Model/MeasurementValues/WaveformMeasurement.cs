using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Shared conversion between typed measurement values and the JObject stored in
    /// Measurement.Value.
    /// </summary>
    public abstract class BaseMeasurementValue<T> : IMeasurementValue
    {
        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }

        public static T FromJObject(JObject jObject)
        {
            return jObject.ToObject<T>();
        }
    }

    /// <summary>
    /// A big chunk of samples recorded at a point in time, like a scope trace.
    /// </summary>
    public class WaveformMeasurement : BaseMeasurementValue<WaveformMeasurement>
    {
        /// <summary>
        /// Required.Always also applies when writing, so both lists must be set before ToJObject is
        /// called.
        /// </summary>
        [JsonProperty("xValues", Required = Required.Always)] public List<double> XValues { get; set; }
        [JsonProperty("yValues", Required = Required.Always)] public List<double> YValues { get; set; }
    }
}
