using System.Collections.Generic;
using Newtonsoft.Json;

namespace Keysight.N8844A
{
    /// <summary>
    /// Represents an eye diagram.
    /// The histogram is a binned 2D representation of the waveforms the comprise the eye.
    /// The histogram is a 1d row-major array representation of a table where the center point of each bin is (xValue, yValue)
    /// for row (yValue - yMin) / yRange + 0.5 and x index (xValue - xMin) / xRange + 0.5.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EyeMeasurement : BaseMeasurementValue<EyeMeasurement>
    {
        /// <summary>
        /// Required.Always makes deserialization throw when any of these fields is missing or null.
        /// </summary>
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

        /// <summary>
        /// Holds Width * Height entries in row-major order, so index = row * Width + column. For
        /// example, with Width 4 and Height 3 there are 12 entries, and row 1, column 2 sits at
        /// index 6. Each bin is a byte, 0 to 255.
        /// </summary>
        [JsonProperty("histogram", Required = Required.Always)] 
        public List<byte> Histogram{ get; set; }
        
    }
}
