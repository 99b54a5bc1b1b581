using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Keysight.N8844A
{
    /// <summary>
    /// Represents a measurement tuple taken as part of a measurement event.
    /// The tuple has a measurement definition name, a measurement definition group,
    /// and a generic measurement value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MeasurementWithId
    {
        /// <summary>
        /// Gets or Sets Id of the measurement tuple.
        /// Only present when a measurement is returned in a response from the API.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        /// <summary>
        /// Value of the measurement definition to use for this measurement.  Required.
        /// </summary>
        [JsonProperty("measurementDefinitionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementDefinitionName { get; set; }
        /// <summary>
        /// Value of the measurement definition group to use for this measurement. 
        /// Optional if the dataset only has one group per measurement name, required otherwise.
        /// </summary>
        [JsonProperty("measurementDefinitionGroup", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementDefinitionGroup { get; set; }

        /// <summary>
        /// The measurement value.  May be scalar, waveform, table, etc.
        /// Constrained by the <c><see cref="PropertyType"/>measurementType</c> of the measurement definition.
        /// Use <see cref="MeasurementWithId.GetValue{T}"/> to convert to a generic type.
        /// Use <see cref="Measurement.SetValue{T}(T)"/> to add a meaurement value.
        /// </summary>
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject Value { get; set; }

        /// <summary>
        /// If true, this measurement is hidden from queries unless the <see cref="SplitRequest.IncludeHidden"/>
        /// option is set to true in the request body.
        /// </summary>
        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool Hidden { get; set; }

        /// <summary>
        /// Null when the JSON has no "properties" member, not an empty list. It is also omitted
        /// from output when null.
        /// </summary>
        [JsonProperty("properties", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Property> Properties { get; set; }

        /// <summary>
        /// Null when the JSON has no "attachmentInfo" member. It is omitted from output when null.
        /// </summary>
        [JsonProperty("attachmentInfo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public AttachmentInfo AttachmentInfo { get; set; }

        /// <summary>
        /// Converts the <see cref="MeasurementWithId.Value"/> into an instance of T.  T constrained to
        /// <see cref="IMeasurementValue"/>.
        /// </summary>
        public T GetValue<T>() where T : IMeasurementValue
        {
            // Value is null when the JSON had no "value" member, and calling ToObject on it then
            // throws. Members of T marked Required.Always also throw when absent.
            return Value.ToObject<T>();
        }
    }
}
