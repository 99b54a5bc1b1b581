/*
 * JSON models for datasets. Dataset and DatasetMetadata describe what the server lists and
 * reports. DatasetUploadRequest carries field definitions and measurement events for a
 * create-or-update PUT, and MeasurementEvent pairs field values with attachment ids.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Keysight.KS6800A
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Dataset
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("permission")]
        public string Permission { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Defaults to -1, so a response that omits the count, or sends null, which Ignore skips,
        /// still differs from a real count of 0.
        /// </summary>
        [JsonProperty("measurementCount", NullValueHandling = NullValueHandling.Ignore)]
        public int MeasurementCount { get; set; } = -1;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DatasetMetadata
    {
        [JsonProperty("dataset")]
        public Dataset Dataset { get; set; }

        [JsonProperty("fieldDefinitions")]
        public List<FieldDefinition> FieldDefinitions { get; set; }
    }

    /// <summary>
    /// Both lists start empty, so callers can Add without null checks. FailOnError is sent as true
    /// unless set otherwise.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DatasetUploadRequest
    {
        [JsonProperty("datasetName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string DatasetName { get; set; }

        [JsonProperty("fieldDefinitions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<FieldDefinition> FieldDefinitions { get; set; } = new List<FieldDefinition>();

        [JsonProperty("measurementEvents", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<MeasurementEvent> MeasurementEvents { get; set; } = new List<MeasurementEvent>();

        [JsonProperty("failOnError")]
        public bool FailOnError { get; set; } = true;
    }

    /// <summary>
    /// Without opt-in serialization, every public member is serialized, and here that is just the
    /// two attributed lists.
    /// </summary>
    public class MeasurementEvent
    {
        [JsonProperty("fieldValues", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public List<FieldValue> FieldValues { get; set; } = new List<FieldValue>();

        [JsonProperty("attachmentReferences", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<int> AttachmentReferences { get; set; } = new List<int>();
    }

}
