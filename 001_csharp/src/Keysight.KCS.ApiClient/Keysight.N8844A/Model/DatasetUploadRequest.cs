using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Keysight.N8844A.Internal;

namespace Keysight.N8844A
{
    /// <summary>
    /// Represents a file to be uploaded as an attachment alongside measurement data.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// The constructor always assigns this, so the -1 initializer is never observed. The value
        /// must match the ids listed in MeasurementEvent.AttachmentReferences.
        /// </summary>
        public int ReferenceId { get; } = -1;
        /// <summary>
        /// Each call must return a new stream positioned at the start of the data. A stream that
        /// was returned before may already be read to its end.
        /// </summary>
        public Func<Stream> StreamSupplier { get; }
        /// <summary>
        /// Filename is stored as given and returned in download responses.
        /// </summary>
        public string Filename { get; }

        /// <summary>
        /// Creates a new attachment with the specified values.
        /// </summary>
        /// <param name="referenceId">The reference id.  Attachment measurement events reference the attachment by this id and
        /// the related information will be included in query/download responses.</param>
        /// <param name="filename">Name of the file...  Will be included in download responses.</param>
        /// <param name="streamSupplier">Delegate that returns a new stream containing the attachment data each time it is called.</param>
        public Attachment(int referenceId, string filename, Func<Stream> streamSupplier)
        {
            // Arguments are not checked. A null filename or supplier is accepted here.
            ReferenceId = referenceId;
            StreamSupplier = streamSupplier;
            Filename = filename;
        }
    }

    /// <summary>
    /// Uploads a new dataset to KDC.  Datasets can include measurement definitions, properties assigned
    /// to all measurement events, and measurement events with measurement data.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DatasetUploadRequest
    {
        /// <summary>
        /// Name of the dataset.
        /// </summary>
        [JsonProperty("datasetName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string DatasetName { get; set; }
        /// <summary>
        /// Gets or Sets PropertyDefinitions
        /// </summary>
        [JsonProperty("propertyDefinitions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<PropertyDefinition> PropertyDefinitions { get; set; } = new List<PropertyDefinition>();
    
        /// <summary>
        /// Gets or Sets MeasurementDefinitions
        /// </summary>
        [JsonProperty("measurementDefinitions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<MeasurementDefinition> MeasurementDefinitions { get; set; } = new List<MeasurementDefinition>();
    
        /// <summary>
        /// Gets or Sets MeasurementEvents
        /// </summary>
        [JsonProperty("measurementEvents", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<MeasurementEvent> MeasurementEvents { get; set; } = new List<MeasurementEvent>();
        /// <summary>
        /// Gets or Sets Attachments
        /// </summary>
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        /// <summary>
        /// If set to false, measurements that failed validation against the dataset's constraints
        /// will not be stored, but all other measurements will after the request is completed.
        /// If set to true (the default), the entire request will fail if any measurement validation fails.
        /// Note that validation failures take the form of a 200 response with explanations in the JSON body.
        /// </summary>
        public bool FailOnError { get; set; } = true;
    }
}
