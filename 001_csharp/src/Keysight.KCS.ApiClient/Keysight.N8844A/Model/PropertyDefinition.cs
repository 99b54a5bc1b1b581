using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Keysight.N8844A
{
    /// <summary>
    /// Represents a dynamic measurement metadata element that can be associated with one or more measurement events.
    /// Values represented by property definitions that are self-defining in the JSON do not have to be described within a property definition.
    /// See <see cref="KdcClient.DownloadDataset(int, KdcClient.RawDataFormat)"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PropertyDefinition
    {
        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <summary>
        /// Gets or Sets Group
        /// </summary>
        [JsonProperty("group", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Group { get; set; }
        /// <summary>
        /// Gets or Sets ReferenceInformation
        /// </summary>
        [JsonProperty("ReferenceInformation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReferenceInformation { get; set; }
        /// <summary>
        /// Gets or Sets PropertyType
        /// </summary>
        [JsonProperty("propertyType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PropertyType PropertyType { get; set; } = PropertyType.Text;
    }

    /// <summary>
    /// A <see cref="PropertyDefinition"/> with an assigned id.
    /// This assignment is returned from <see cref="KdcClient.PutDataset(DatasetUploadRequest)"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PropertyDefinitionWithId : PropertyDefinition
    {
        /// <summary>
        /// Id used to reference the definition in other parts of the upload request and throughout the API.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
    }
}
