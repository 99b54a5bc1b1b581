using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// Represents a unique measurement tuple that is part of the schema for a dataset.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MeasurementDefinition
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
        /// Gets or Sets MeasurementType
        /// </summary>
        [JsonProperty("measurementType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MeasurementType { get; set; } = MeasurementTypes.Scalar;
        /// <summary>
        /// Gets or Sets Configuration
        /// </summary>
        [JsonProperty("configuration", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject Configuration { get; set; }
        /// <summary>
        /// Gets or Sets ReferenceInformation
        /// </summary>
        [JsonProperty("ReferenceInformation", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReferenceInformation { get; set; }

        /// <summary>
        /// A null Configuration gives default(T), which is null for reference types, instead of a
        /// deserialization error.
        /// </summary>
        public T GetConfiguration<T>() where T : IMeasurementConfiguration
        {
            return Configuration == null ? default(T) : Configuration.ToObject<T>();
        }

        /// <summary>
        /// This replaces Configuration wholesale, so keys already present, such as
        /// referenceInformation, are lost unless the new configuration carries them.
        /// </summary>
        public void SetConfiguration<T>(T configuration) where T : IMeasurementConfiguration
        {
            Configuration = configuration.ToJObject();
        }
    }
    /// <summary>
    /// A <see cref="MeasurementDefinition"/> with an assigned id.
    /// This assignment is returned from <see cref="KdcClient.PutDataset(DatasetUploadRequest)"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MeasurementDefinitionWithId: MeasurementDefinition
    {
        /// <summary>
        /// The new assigned id.
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
    }
}
