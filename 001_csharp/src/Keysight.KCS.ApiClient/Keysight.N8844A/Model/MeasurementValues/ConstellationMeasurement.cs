using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// This class has no JsonProperty attributes. JObject.FromObject therefore writes the names X,
    /// Y and CenterIndex exactly as declared.
    /// </summary>
    public class ConstellationPoint
    {
        /// <summary>X</summary>
        public double X { get; set; }
        /// <summary>Y</summary>
        public double Y { get; set; }
        /// <summary>Index into the list of constellation centers</summary>
        public int CenterIndex { get; set; }
    }

    /// <summary>
    /// Represents a list of points where each point has an X and Y float and an integer index that
    /// indexes into the list of constellation centers.
    /// </summary>
    public class ConstellationMeasurement : BaseMeasurementValue<ConstellationMeasurement>
    {
        /// <summary>
        /// Gets or Sets Points
        /// </summary>
        public List<ConstellationPoint> Points { get; set; }
    }
}
