using System.Collections.Generic;
using Newtonsoft.Json;

namespace Keysight.N8844A
{
    /// <summary>
    /// A measurement event represents a point in time and one or more measurements taken at that
    /// point in time.  Attachments may be included in the measurements with
    /// <see cref="DatasetUploadRequest.Attachments"/> and the <c>AttachmentReferences</c> field.
    /// </summary>
    public class MeasurementEvent
    {
        /// <summary>
        /// Both lists start empty, not null. NullValueHandling.Ignore drops only null values, so an
        /// empty list is still written as [].
        /// </summary>
        [JsonProperty("measurements", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Measurement> Measurements { get; set; } = new List<Measurement>();
        /// <summary>
        /// Property entries apply to this event only.
        /// </summary>
        [JsonProperty("properties", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<Property> Properties { get; set; } = new List<Property>();
        /// <summary>
        /// Gets or Sets AttachmentReferences
        /// </summary>
        [JsonProperty("attachmentReferences", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<int> AttachmentReferences { get; set; } = new List<int>();
    }
}
