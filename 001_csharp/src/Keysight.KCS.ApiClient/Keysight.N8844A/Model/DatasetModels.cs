using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Value is held as a raw JObject so one Measurement can carry any measurement type. Use
    /// SetValue to fill it from a typed value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Measurement
    {
        /// <summary>
        /// Gets or Sets MeasurementDefinitionName
        /// </summary>
        [JsonProperty("measurementDefinitionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementDefinitionName { get; set; }
        /// <summary>
        /// Gets or Sets MeasurementDefinitionGroup
        /// </summary>
        [JsonProperty("measurementDefinitionGroup", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementDefinitionGroup { get; set; }
        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject Value { get; set; }

        /// <summary>
        /// Converts the value immediately. Later changes to the passed object do not reach Value. A
        /// null value throws before Value is assigned.
        /// </summary>
        public void SetValue<T>(T value) where T : IMeasurementValue
        {
            Value = value.ToJObject();
        }
    }

    /// <summary>
    /// MeasurementEventIndex is a non-nullable int. If the field is absent from the response, it
    /// reads as 0, which cannot be told apart from the first event.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ParseError
    {
        /// <summary>
        /// Gets or Sets MeasurementEventIndex
        /// </summary>
        [JsonProperty("measurementEventIndex", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int MeasurementEventIndex { get; set; }
        /// <summary>
        /// Gets or Sets DefinitionGroup
        /// </summary>
        [JsonProperty("definitionGroup", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DefinitionGroup { get; set; }
        /// <summary>
        /// Gets or Sets DefinitionName
        /// </summary>
        [JsonProperty("definitionName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DefinitionName { get; set; }
        /// <summary>
        /// Gets or Sets Error
        /// </summary>
        [JsonProperty("error", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }
    }

    /// <summary>
    /// Response to a dataset upload. The definitions come back with server-assigned ids, which are
    /// used to reference them later. Lists missing from the JSON stay null rather than empty, so
    /// check them before iterating.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DatasetUploadResponse
    {
        /// <summary>
        /// Gets or Sets Dataset
        /// </summary>
        [JsonProperty("dataset", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Dataset Dataset { get; set; }
        /// <summary>
        /// Gets or Sets PropertyDefinitions
        /// </summary>
        [JsonProperty("propertyDefinitions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<PropertyDefinitionWithId> PropertyDefinitions { get; set; }
        /// <summary>
        /// Gets or Sets MeasurementDefinitions
        /// </summary>
        [JsonProperty("measurementDefinitions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<MeasurementDefinitionWithId> MeasurementDefinitions { get; set; }
        /// <summary>
        /// Gets or Sets ParseErrors
        /// </summary>
        [JsonProperty("parseErrors", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<ParseError> ParseErrors { get; set; }
    }
}
