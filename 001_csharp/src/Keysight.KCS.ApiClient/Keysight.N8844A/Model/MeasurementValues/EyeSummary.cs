/*
 * Typed views of eye-diagram summary JSON. GlobalEyeSummary holds the grid's size and axis
 * extents, EyeSummary holds histogram values, and both are built from a JObject through
 * BaseSummary<T>.FromJObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Parent class for JSON parsable summaries.
    /// </summary>
    public class BaseSummary<T>
    {
        /// <summary>
        /// Json.NET maps fields by their JsonProperty names; because every member below is
        /// Required.Always, a missing field throws instead of defaulting.
        /// </summary>
        public static T FromJObject(JObject jObject)
        {
            return jObject.ToObject<T>();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class GlobalEyeSummary : BaseSummary<GlobalEyeSummary>
    {
        [JsonProperty("width", Required = Required.Always)] 
        public int Width { get; set; }
        [JsonProperty("height", Required = Required.Always)] 
        public int Height { get; set; }
        [JsonProperty("xMin", Required = Required.Always)] 
        public double XMin { get; set; }
        [JsonProperty("yMin", Required = Required.Always)] 
        public double YMin { get; set; }
        [JsonProperty("xRange", Required = Required.Always)] 
        public double XRange { get; set; }
        [JsonProperty("yRange", Required = Required.Always)] 
        public double YRange { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class EyeSummary : BaseSummary<EyeSummary>
    {
        [JsonProperty("histogram", Required = Required.Always)] 
        public List<double> Histogram { get; set; }
    }
}
