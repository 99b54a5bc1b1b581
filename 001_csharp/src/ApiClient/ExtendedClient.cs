/*
 * Issues extra repository requests for attachments, URL favorites, grouped measurement
 * definitions, dataset import, export and merge, and listing all measurements of a dataset. It
 * also defines the JSON models those requests send and receive. Each client method builds a
 * relative route by concatenating ids into a fixed path and hands it to a generic GET, POST or
 * DELETE helper. It returns that helper's task without awaiting, so errors surface when the caller
 * awaits. The models carry their own JSON helpers, mostly indented output that ToString reuses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace Keysight.N8844A
{
    /// <summary>
    /// Marked Obsolete, so every use of this class is flagged to callers.
    /// </summary>
    [Obsolete]
    public class ExtendedClient : MeasurementRepositoryClient
    {
        /// <summary>
        /// Only the base URL is configurable; the base constructor's second argument is always null
        /// here.
        /// </summary>
        public ExtendedClient(string baseUrl) : base(baseUrl, null)
        {

        }

        public Task<List<LegacyAttachment>> GetAttachmentsAsync(int measurementId, CancellationToken? cancellationToken = null)
        {
            // With measurementId 42 the route is "attachments/42/info-list".
            var path = "attachments/" + measurementId + "/info-list";
            return BasicGet<List<LegacyAttachment>>(path, cancellationToken);
        }

        public Task<UrlFavorites> GetFavoriteUrl(long id, CancellationToken? cancellationToken = null)
        {
            // The long id is converted to int before it is placed in the route.
            var path = "url-favorites/" + (int)id;
            return BasicGet<UrlFavorites>(path, cancellationToken);
        }

        public Task<UrlFavorites> AddAnUrl(UrlFavorites urlFavorite, CancellationToken? cancellationToken = null)
        {
            var path = "url-favorites";
            // The favorite travels as the request body, and the reply is read back as a
            // UrlFavorites.
            return BasicPost<UrlFavorites>(path, cancellationToken, urlFavorite);
        }

        public Task<ObservableCollection<Dictionary<string, ObservableCollection<MeasurementDefinitionWithId>>>> GetGroupedMeasurementDefinitionsAsync(
            int datasetId, CancellationToken? cancellationToken = null)
        {
            // The reply is a list of maps, each from a group key to that group's definitions.
            var path = "datasets/" + datasetId + "/measurement-definitions/group";
            return BasicGet<ObservableCollection<Dictionary<string, ObservableCollection<MeasurementDefinitionWithId>>>>(path, cancellationToken);
        }


        public Task<Dataset> ImportDatasetAsync(
        PortableDataset portableDataset, CancellationToken? cancellationToken = null)
        {
            var path = "datasets/portable";
            return BasicPost<Dataset>(path, cancellationToken, portableDataset);
        }

        public Task MergeDatasetsAsync(DatasetMergePair datasetMergePair, CancellationToken? cancellationToken = null)
        {
            var path = "datasets/merge";
            // No result is returned; the call completes once the server accepts the merge.
            return EmptyPost(path, cancellationToken, datasetMergePair);
        }

        public Task<PortableDataset> ExportDatasetAsync(
            long datasetId, CancellationToken? cancellationToken = null)
        {
            var path = "datasets/portable/" + datasetId;
            return BasicGet<PortableDataset>(path, cancellationToken);
        }

        public Task<ObservableCollection<MeasurementWithId>> GetAllMeasurementsAsync(int datasetId, CancellationToken? cancellationToken = null)
        {
            var path = "datasets/" + datasetId + "/measurements";
            return BasicGet<ObservableCollection<MeasurementWithId>>(path, cancellationToken);
        }

        public Task<ObservableCollection<LegacyAttachment>> GetAllAttachments(CancellationToken? cancellationToken = null)
        {
            var path = "attachments/all-info";
            return BasicGet<ObservableCollection<LegacyAttachment>>(path, cancellationToken);
        }

        public Task DetachAllAttachmentsFromAMeasurement(int measurementId, CancellationToken? cancellationToken = null)
        {
            // This route takes a measurement id, while DeleteAttachmentAsync below takes an
            // attachment id.
            var path = "attachments/" + measurementId + "/detach";
            return EmptyDelete(path, cancellationToken);
        }

        public Task DeleteAttachmentAsync(int attachmentId, CancellationToken? cancellationToken = null)
        {
            var path = "attachments/" + attachmentId + "/delete";
            return EmptyDelete(path, cancellationToken);
        }

    }

    public class UrlFavorites
    {
        /// <summary>
        /// A null Id is left out of the JSON, so a new favorite can be posted without an id field.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        public string Url { get; set; }

        public string Configuration { get; set; }

        public DateTime? TimeStamp { get; set; }


        /// <summary>
        /// A missing TimeStamp counts as expired; otherwise only a TimeStamp strictly earlier than
        /// expireTime is expired, so one equal to expireTime is still valid.
        /// </summary>
        public bool IsExpired(DateTime expireTime)
        {
            if (TimeStamp != null)
                return TimeStamp < expireTime;
            else
                return true;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override string ToString()
        {
            return ToJson();
        }
    }
    public class PortableDataset
    {
        public string Name { get; set; }
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
        public override string ToString()
        {
            return ToJson();
        }
        /// <summary>
        /// The collections start empty rather than null, so a fresh instance can be filled directly
        /// and serializes with empty arrays.
        /// </summary>
        public ObservableCollection<MeasurementDefinitionWithId> MeasurementDefinitions { get; set; }
            = new ObservableCollection<MeasurementDefinitionWithId>();
        public ObservableCollection<PropertyDefinitionWithId> PropertyDefinitions { get; set; }
            = new ObservableCollection<PropertyDefinitionWithId>();
        public ObservableCollection<PortableMeasurement> PortableMeasurements { get; set; }
            = new ObservableCollection<PortableMeasurement>();
    }

    public class PortableMeasurement
    {
        /// <summary>
        /// Converts to and from JObject with the default serializer, so all public properties
        /// round-trip.
        /// </summary>
        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }
        public static PortableMeasurement FromJObject(JObject jObject)
        {
            return jObject.ToObject<PortableMeasurement>();
        }
        public string MeasurementDefinitionName { get; set; }
        /// <summary>
        /// Properties has no initializer and stays null until set, unlike Value, which starts as an
        /// empty list.
        /// </summary>
        public ObservableCollection<PortableProperty> Properties { get; set; }
        public List<JObject> Value { get; set; } = new List<JObject>();
    }

    /// <summary>
    /// Opt-in serialization writes only the three attributed members under lowercase names and
    /// skips null ones. ToJson here produces compact single-line JSON, unlike the other models'
    /// indented output.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PortableProperty
    {
        [JsonProperty(PropertyName = "name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "group", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Group { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static PortableProperty FromJson(string data)
        {
            return JsonConvert.DeserializeObject<PortableProperty>(data);
        }

    }

    public class LegacyAttachment
    {
        /// <summary>
        /// Id is omitted from JSON when null; Size is a long and has no such handling.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        public long Size { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    /// <summary>
    /// Names a source dataset and a destination dataset and pairs up their measurement and property
    /// types; both pair lists are null until assigned.
    /// </summary>
    public class DatasetMergePair
    {
        public long DatasetToMergeId { get; set; }

        public long DestinationDatasetId { get; set; }

        public List<MeasurementTypeMergePair> MeasurementTypeMergePairs { get; set; }

        public List<PropertyTypeMergePair> PropertyTypeMergePairs { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    /// <summary>
    /// Pairs a source measurement type with a destination id that may be left null; the overwrite
    /// flag defaults to false.
    /// </summary>
    public class MeasurementTypeMergePair
    {
        public long MeasurementTypeToMergeId { get; set; }

        public long? DestinationMeasurementTypeId { get; set; }

        public bool SourceMetadataOverwritesDestination { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    /// <summary>
    /// Same shape as MeasurementTypeMergePair, applied to property types.
    /// </summary>
    public class PropertyTypeMergePair
    {
        public long PropertyTypeToMergeId { get; set; }

        public long? DestinationPropertyTypeId { get; set; }

        public bool SourceMetadataOverwritesDestination { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override string ToString()
        {
            return ToJson();
        }
    }
}
