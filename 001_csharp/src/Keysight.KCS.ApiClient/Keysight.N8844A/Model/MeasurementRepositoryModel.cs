using System.Collections.Generic;
using Newtonsoft.Json;

namespace Keysight.N8844A
{
    /// <summary>
    /// Summary statistics for a set of points. Under MemberSerialization.OptIn, only members
    /// carrying JsonProperty are read or written, so a new property needs that attribute to reach
    /// the wire. None of the members is required. A key missing from the payload leaves the
    /// property at its default, so a Count of 0 cannot be told apart from a count that was never
    /// sent. The same holds for 0.0 in the double fields.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseStats
    {
        /// <summary>
        /// Get or Sets the number of points that were used to compute the rest of the fields.
        /// </summary>

        [JsonProperty("count")]
        public int Count { get; set; }

        /// <summary>
        /// Gets or Sets the number of kernel density estimation (KDE) endpoints that were discarded as outliers.
        /// </summary>

        [JsonProperty("outlierCount")]
        public int OutlierCount { get; set; }

        /// <summary>
        /// Gets or Sets the standard deviation.
        /// </summary>

        [JsonProperty("standardDeviation")]
        public double StandardDeviation { get; set; }

        /// <summary>
        /// Gets or Sets the minimum value found amongst all points.
        /// </summary>

        [JsonProperty("minimum")]
        public double Minimum { get; set; }

        /// <summary>
        /// Gets or Sets the lower value with KDE &gt; 0.5^3
        /// </summary>

        [JsonProperty("lowerQuantile")]
        public double LowerQuantile { get; set; }

        /// <summary>
        /// Gets or Sets the mean value measured.
        /// </summary>

        [JsonProperty("mean")]
        public double Mean { get; set; }

        /// <summary>
        /// Gets or Sets the median value measured.
        /// </summary>

        [JsonProperty("median")]
        public double Median { get; set; }

        /// <summary>
        /// Gets or Sets he upper value of KDE which is greater than 0.5^3
        /// </summary>

        [JsonProperty("upperQuantile")]
        public double UpperQuantile { get; set; }

        /// <summary>
        /// Gets or Sets the maximum value found amongst all points.
        /// </summary>

        [JsonProperty("maximum")]
        public double Maximum { get; set; }
    }

    /// <summary>
    /// Describes a measurement in x-y coordinates.
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class Point
    {
        /// <summary>
        /// Gets or Sets the X pointing of a measurement.
        /// </summary>

        [JsonProperty("x")]
        public double X { get; set; }

        /// <summary>
        /// Gets or Sets the Y pointing of the measurement.
        /// </summary>

        [JsonProperty("y")]
        public double Y { get; set; }

    }

    /// <summary>
    /// Describes a kernel density estimation.
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class KernelDensityEstimate
    {
        /// <summary>
        /// Gets or Sets measurements with an X and Y coordinates.
        /// </summary>

        [JsonProperty("points")]
        public List<Point> Points { get; set; }

        /// <summary>
        /// Gets or Sets a BaseStats object which describes the KernelDensityEstimate.
        /// </summary>

        [JsonProperty("baseStats")]
        public BaseStats BaseStats { get; set; }
    }

    /// <summary>
    /// Describes whether two datasets came from the same population.
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class Baseline
    {
        /// <summary>
        /// Gets or Sets an object that describes the statisticals 
        /// measurements of the datasets.
        /// </summary>

        [JsonProperty("kde")]
        public KernelDensityEstimate Kde { get; set; }

    }

    /// <summary>
    /// Dataset
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class Dataset
    {

        /// <summary>
        /// The id of the dataset that was uploaded
        /// </summary>

        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        /// <summary>
        /// The name of the dataset that was uploaded
        /// </summary>

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Describes whether a dataset was precomputed or not.
        /// </summary>

        [JsonProperty("precomputed", NullValueHandling = NullValueHandling.Ignore)]
        public bool Precomputed { get; set; }
    }

    /// <summary>
    /// Every member is marked Required.Always, so Json.NET throws a JsonSerializationException on
    /// deserialization if "measurementCount", "measurementDefinitionCounts" or
    /// "samplePropertyValues" is missing or null. Adding a member here with the same setting makes
    /// older payloads without it fail to load. The dictionary keys arrive as JSON property names
    /// and must parse as int; "12": 3 becomes key 12 with value 3.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DatasetStatistics
    {
        /// <summary>
        /// Gets or Sets the count on the Measurement.
        /// </summary>

        [JsonProperty("measurementCount", Required = Required.Always)]
        public int MeasurementCount { get; set; }

        /// <summary>
        /// Gets or Sets the count on the Measurement Definition.
        /// </summary>

        [JsonProperty("measurementDefinitionCounts", Required = Required.Always)]
        public Dictionary<int, int> MeasurementDefinitionCounts { get; set; }

        /// <summary>
        /// Gets or Sets the count on the properties.
        /// </summary>

        [JsonProperty("samplePropertyValues", Required = Required.Always)]
        public Dictionary<int, string[]> SamplePropertyValues { get; set; }
    }


    /// <summary>
    /// This class has no JsonObject or JsonProperty attributes, so Json.NET uses its default
    /// opt-out rules. Every public property is serialized under its C# name, such as
    /// "FitnessScore", and incoming names are matched without regard to case. Renaming a property
    /// therefore changes the JSON name it is read from and written to. MinimumValue and
    /// MaximumValue are kept as strings, so no numeric parsing happens during deserialization.
    /// </summary>
    public class Explanation
    {
        /// <summary>
        /// Gets or Sets a bool to determine if a measurement is in a test range.
        /// </summary>

        public bool IsRange { get; set; }

        /// <summary>
        /// Gets or Sets the percentage as an explanation.
        /// </summary>

        public double FitnessScore { get; set; }

        /// <summary>
        /// Gets or Sets a unique id a property definition created.
        /// </summary>

        public int PropertyDefinitionId { get; set; }

        /// <summary>
        /// Gets or Sets the value of a measurement.
        /// </summary>

        public string Value { get; set; }

        /// <summary>
        /// Gets or Sets the minimum value.
        /// </summary>

        public string MinimumValue { get; set; }

        /// <summary>
        /// Gets or Sets the maximum value.
        /// </summary>
        public string MaximumValue { get; set; }

    }

    /// <summary>
    /// Property
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class Property
    {

        /// <summary>
        /// The name of the property definition.
        /// </summary>

        [JsonProperty("propertyDefinitionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyDefinitionName { get; set; }

        /// <summary>
        /// The group name of the property definition.
        /// </summary>

        [JsonProperty("propertyDefinitionGroup", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyDefinitionGroup { get; set; }
        /// <summary>
        /// The value of the property as a string
        /// </summary>

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }


    /// <summary>
    /// AttachmentInfo
    /// </summary>

    [JsonObject(MemberSerialization.OptIn)]
    public class AttachmentInfo
    {

        /// <summary>
        /// The number of attachments referenced in some measurement events.
        /// </summary>

        [JsonProperty("numberOfAttachments", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int NumberOfAttachments { get; set; }
        /// <summary>
        /// The total number of bytes in all the attachments that are referenced.
        /// </summary>

        [JsonProperty("totalNumberOfBytes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long TotalNumberOfBytes { get; set; }
    }
}
