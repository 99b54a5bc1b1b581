/*
 * Adapts a legacy measurement-repository API onto a dataframe database client and an attachments
 * client, translating between the old shapes (datasets and measurement or property definitions
 * addressed by integer id) and the new ones (named datasets with field definitions). The backing
 * service knows only names, so two name/id caches are filled whenever datasets or dataset metadata
 * are fetched, and an id lookup that misses its cache refreshes it once before failing. A field
 * name carries an optional group as escaped "group:name", built by ConvertName on upload and split
 * by ExtractGroup and ExtractName on read. Uploads run in a fixed order: attachments first to get
 * link objects, then the converted request, then a re-read that builds the legacy response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Keysight.Client;
using Keysight.KS6800A;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    /// <summary>
    /// The Obsolete attribute makes the compiler warn at every use of this class.
    /// </summary>
    [Obsolete]
    public class MeasurementRepositoryClient : KeysightHttpClient
    {
        /// <summary>
        /// Handles all dataset listing, metadata, existence checks and uploads; the base HTTP
        /// client is used only for the version and user endpoints.
        /// </summary>
        private DataframeDbClient _dfdbClient;
        /// <summary>
        /// Used only to upload attachment streams before a dataset upload.
        /// </summary>
        private AttachmentsClient _attachmentsClient;
        /// <summary>
        /// Maps dataset names to the integer ids legacy callers use; a name is added whenever a
        /// dataset is fetched, listed or uploaded, and ids are read back through GetIdFromName.
        /// </summary>
        private Cache _datasetsCache = new Cache();
        /// <summary>
        /// Shared by all datasets and filled with every field name from each metadata fetch, both
        /// measurement and property fields, so one id space covers both kinds of definition.
        /// </summary>
        private Cache _fieldDefinitionsCache = new Cache();

        /// <summary>
        /// The base client gets the base URL joined with "api", which BasicGet paths such as
        /// "configuration/version" are relative to, while the two service clients get the
        /// unmodified base URL.
        /// </summary>
        public MeasurementRepositoryClient(string baseUrl, string proxyUrl=null) : base(Join(baseUrl, "api"), proxyUrl)
        {
            _dfdbClient = new DataframeDbClient(baseUrl, proxyUrl);
            _attachmentsClient = new AttachmentsClient(baseUrl, proxyUrl);
        }

        /// <summary>
        /// Sometimes APIs return localhost urls when they handle enduser traffic
        /// but that doesn't help outside callers.
        /// This method replaces hostname localhost with the correct hostname (from our BaseUrl field).
        /// </summary>
        /// <param name="url">The url (maybe from the API response) to update.</param>
        /// <returns>The updated url (or the same url if unchanged).</returns>
        private string ReplaceLocalHost(string url)
        {
            // Only the host is replaced; scheme, port, path and query of the given url are kept,
            // so a localhost url on port 8080 keeps port 8080 under the external host name.
            var externalHost = new UriBuilder(BaseUrl);
            var newUrl = new UriBuilder(url);
            newUrl.Host = externalHost.Host;
            return newUrl.ToString();
        }

        public async Task<MeasurementRepositoryCapabilities> GetMeasurementRepositoryCapabilities()
        {
            // The Version constructor throws on a string that is not in dotted numeric form, so a
            // malformed server version fails this call rather than returning capabilities.
            var versionString = await this.GetVersionAsync().ConfigureAwait(ContinueOnCapturedContext);
            var version = new Version(versionString);
            // The four measurement types are fixed here and not read from the server; only the
            // version string comes from the service.
            return new MeasurementRepositoryCapabilities(new string[] { MeasurementTypes.Scalar, MeasurementTypes.Waveform, MeasurementTypes.Eye, MeasurementTypes.Constellation })
            {
                Version=versionString,
                SupportsAnalysis = true,
                RequiresAuthentication=false
            };
        }

        /// <param name="clientId">Not used</param>
        /// <param name="clientSecret">Not used</param>
        public Task LoginAsync(string clientId, string clientSecret)
        {
            // Completes at once; no credentials are sent because the capabilities report that
            // authentication is not required.
            return Task.WhenAll();
        }

        /// <see cref="IMeasurementRepositoryClient.GetDatasetAsync"/>
        public async Task<Dataset> GetDatasetByIdAsync(int datasetId, CancellationToken? cancellationToken = null)
        {
            // Two round trips: the id is resolved to a name through the cache (which may list all
            // datasets), then metadata is fetched by that name.
            string name = await GetDatasetNameFromId(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            return await GetDatasetByNameAsync(name, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
        }

        private async Task<string> GetEscapedDatasetNameFromId(int datasetId, CancellationToken? cancellationToken)
        {
            var name = await GetDatasetNameFromId(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // Escapes the name for use as a single URL path segment, so spaces or slashes in a
            // dataset name don't break the path.
            return Uri.EscapeDataString(name);
        }

        private async Task<string> GetDatasetNameFromId(int datasetId, CancellationToken? cancellationToken)
        {
            // Ensure the cache is populated (1st try to pull it from the cache)
            string? name = _datasetsCache.GetNameFromId(datasetId);
            // A miss can mean either an unknown id or a cache not yet filled, so the full dataset
            // list is fetched once, which adds every name, and the lookup is retried.
            if (name == null)
            {
                // If not found it might be because it doesn't exist or because the cache is not fresh, so get all
                // the datasets (which will refresh the cache)
                await GetDatasetsAsync(cancellationToken).ConfigureAwait(ContinueOnCapturedContext);

                // Try again now that the cache is fresh
                name = _datasetsCache.GetNameFromId(datasetId);
                // Still missing after a fresh listing means the id has no dataset, and a plain
                // Exception is raised rather than returning null.
                if (name == null)
                {
                    throw new Exception($"No dataset exists with the id {datasetId}");
                }
            }
            return name;
        }


        /// <summary>
        /// The dataset id is only used to refresh the cache on a miss; the field id itself is
        /// looked up in the cache shared by all datasets.
        /// </summary>
        private async Task<string> GetFieldNameFromId(int datasetId, int fieldId, CancellationToken? cancellationToken)
        {
            // Ensure the cache is populated (1st try to pull it from the cache)
            string? name = _fieldDefinitionsCache.GetNameFromId(fieldId);
            if (name == null)
            {
                // If not found it might be because it doesn't exist or because the cache is not fresh, so get all
                // the definitions (which will refresh the cache)
                await GetPropertyDefinitionsAsync(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);

                // Try again now that the cache is fresh
                name = _fieldDefinitionsCache.GetNameFromId(fieldId);
                if (name == null)
                {
                    throw new Exception($"No field exists with the id {fieldId}");
                }
            }
            return name;
        }

        /// <see cref="IMeasurementRepositoryClient.GetDatasetAsync"/>
        public async Task<Dataset> GetDatasetByNameAsync(string datasetName, CancellationToken? cancellationToken = null)
        {
         
            // A null result means the dataset was not found, and this method then returns null
            // instead of throwing.
            KS6800A.DatasetMetadata? ds = await _dfdbClient.GetDatasetMetadataAsync(datasetName, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            if (ds != null)
            {
                // The name must be in the cache before conversion, since ConvertNewDatasetToLegacy
                // takes the legacy Id from the cache by name.
                _datasetsCache.Add(ds.Dataset.Name);
                return ConvertNewDatasetToLegacy(ds.Dataset);
            }
            return null;
        }


        /// <see cref="IMeasurementRepositoryClient.GetDatasetsAsync"/>
        public async Task<List<Dataset>> GetDatasetsAsync(CancellationToken? cancellationToken = null)
        {
            var payload = await _dfdbClient.GetDatasetsAsync(cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // All names are added before any conversion below, so each converted dataset can find
            // its id in the cache.
            foreach (var dataset in payload)
            {
                _datasetsCache.Add(dataset.Name);
            }
            return payload.Select(dataset => ConvertNewDatasetToLegacy(dataset)).ToList();
        }


        /// <summary>
        /// Precomputed is true for any dataset type other than "standard", including a null or
        /// unknown type.
        /// </summary>
        private Dataset? ConvertNewDatasetToLegacy(KS6800A.Dataset? dataset)
        {
            if (dataset == null)
            {
                return null;
            }
            return new Dataset()
            {
                Id = _datasetsCache.GetIdFromName(dataset.Name),
                Name = dataset.Name,
                Precomputed = (dataset.Type != "standard")
            };
        }

        /// <see cref="IMeasurementRepositoryClient.GetCurrentUserAsync"/>
        public Task<User> GetCurrentUserAsync(CancellationToken? cancellationToken = null)
        {
            return BasicGet<User>("utility/users", cancellationToken);
        }


        /// <see cref="IMeasurementRepositoryClient.QueryForMeasurementExistenceByKeyAsync"/>
        public async Task<List<bool>> QueryForMeasurementExistenceByKeyAsync(int datasetId, int measurementDefinitionId, int propertyDefinitionId, IEnumerable<string> values, CancellationToken? cancellationToken = null)
        {
            // Results are appended in the same order as values, one bool per value, so callers
            // match them by position.
            List<bool> result = new List<bool>();
            // All three names are resolved before the loop; an unknown dataset or field id throws
            // here even when values is empty.
            string datasetName = await GetDatasetNameFromId(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            string fieldName = await GetFieldNameFromId(datasetId, propertyDefinitionId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            string measFieldName = await GetFieldNameFromId(datasetId, measurementDefinitionId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            foreach (string value in values)
            {
                // Cancellation is only checked between values; a request already in flight is
                // governed by the token passed to CheckMeasurementsAsync.
                if (cancellationToken.HasValue && cancellationToken.Value.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // One request per value: only rows whose key field equals the value and whose
                // measurement field exists match; a null value is compared as an empty string.
                LoadRequest request = new()
                {
                    DatasetName = datasetName,
                    FieldsToLoad = new List<string> { fieldName },
                    GlobalFilter = new JObject(
                        new JProperty("$and", new JArray(
                            new JObject(new JProperty(fieldName, value ?? string.Empty)),
                            new JObject(new JProperty(measFieldName, new JObject(new JProperty("$exists", true)))))))
                };

                result.Add(await _dfdbClient.CheckMeasurementsAsync(datasetName, request, cancellationToken).ConfigureAwait(ContinueOnCapturedContext));
            }
            return result;
        }


        /// <see cref="IMeasurementRepositoryClient.GetMeasurementDefinitionsAsync"/>
        public async Task<List<MeasurementDefinitionWithId>> GetMeasurementDefinitionsAsync(int datasetId, CancellationToken? cancellationToken = null)
        {
            var datasetName = await GetDatasetNameFromId(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            var metadata = await _dfdbClient.GetDatasetMetadataAsync(datasetName, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            if (metadata != null)
            {
                AddMetadataToIdCache(metadata);
                // Measurement definitions are the fields flagged IsMeasurement; the cache is
                // filled first so each converted definition can get its id.
                return metadata.FieldDefinitions.Where(fd => fd.IsMeasurement).Select(fd => ConvertFieldDefinitionToMeasurementDefinition(fd)).ToList();
            }
            // An unknown dataset name from the service yields an empty list rather than an
            // exception.
            return new List<MeasurementDefinitionWithId>();
        }


        private void AddMetadataToIdCache(DatasetMetadata metadata)
        {
            foreach (var fd in metadata.FieldDefinitions)
            {
                _fieldDefinitionsCache.Add(fd.Name);
            }
        }


        /// <summary>
        /// Rebuilds legacy fields from the stored field: group and name come from splitting the
        /// field name, and reference information is unescaped from the configuration, reversing the
        /// escaping done in ConvertDatasetUploadRequest.
        /// </summary>
        private MeasurementDefinitionWithId ConvertFieldDefinitionToMeasurementDefinition(KS6800A.FieldDefinition? fieldDefinition)
        {
            if (fieldDefinition == null)
            {
                return null;
            }
            string? refInfo = null;
            var refInfoToken = fieldDefinition.Configuration["referenceInformation"];
            // Only a string token is read; a missing or non-string referenceInformation leaves
            // ReferenceInformation null.
            if (refInfoToken != null && refInfoToken.Type == JTokenType.String)
            {
                refInfo = Uri.UnescapeDataString(refInfoToken.Value<string>());
            }
            return new MeasurementDefinitionWithId()
            {
                Configuration = fieldDefinition.Configuration,
                Group = ExtractGroup(fieldDefinition.Name),
                Name = ExtractName(fieldDefinition.Name),
                Id = _fieldDefinitionsCache.GetIdFromName(fieldDefinition.Name),
                MeasurementType = ConvertFieldTypeToMeasurementType(fieldDefinition.FieldType),
                ReferenceInformation = refInfo
            };
        }

        /// <summary>
        /// Splits at the first colon only: "Rx%20Path:Eye%20Height" gives group "Rx Path"; a name
        /// with no colon has no group and returns null.
        /// </summary>
        private string? ExtractGroup(string name)
        {
            int index = name.IndexOf(':');
            if (index >= 0) {
                return Uri.UnescapeDataString(name.Substring(0, index));
            }
            return null;
        }

        /// <summary>
        /// Takes everything after the first colon, so "Rx%20Path:Eye%20Height" gives "Eye Height";
        /// ConvertName escapes any colon inside a group or name as %3A, so the first literal colon
        /// is always the separator.
        /// </summary>
        private string ExtractName(string name)
        {
            int index = name.IndexOf(':');
            if (index >= 0)
            {
                return Uri.UnescapeDataString(name.Substring(index+1));
            } else
            {
                return Uri.UnescapeDataString(name);
            }
        }

        /// <see cref="IMeasurementRepositoryClient.GetMeasurementDefinitionByIdAsync(int, int, CancellationToken?)"/>
        public async Task<MeasurementDefinitionWithId> GetMeasurementDefinitionByIdAsync(int datasetId, int measurementDefinitionId, CancellationToken? cancellationToken = null)
        {
            // Fetches and converts every measurement definition of the dataset on each call, then
            // returns null when no id matches.
            var definitions = await GetMeasurementDefinitionsAsync(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            return definitions.FirstOrDefault(md => md.Id == measurementDefinitionId);
        }

        /// <see cref="IMeasurementRepositoryClient.GetMeasurementDefinitionByNameAsync(int, string, string?, CancellationToken?)"/>
        public async Task<MeasurementDefinitionWithId> GetMeasurementDefinitionByNameAsync(int datasetId, string measurementDefinitionName, string? measurementDefinitionGroup = null, CancellationToken? cancellationToken = null)
        {
            var definitions = await GetMeasurementDefinitionsAsync(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // Names and groups compare case-insensitively using the current culture; a null group
            // matches any group, while a given group never matches a definition with no group.
            return definitions.FirstOrDefault(md => md.Name.ToLower() == measurementDefinitionName.ToLower() && (measurementDefinitionGroup == null || md.Group?.ToLower() == measurementDefinitionGroup.ToLower()));
        }


        /// <see cref="IMeasurementRepositoryClient.GetPropertyDefinitionsAsync(int, CancellationToken?)"/>
        public async Task<List<PropertyDefinitionWithId>> GetPropertyDefinitionsAsync(int datasetId, CancellationToken? cancellationToken = null)
        {
            var datasetName = await GetDatasetNameFromId(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            var metadata = await _dfdbClient.GetDatasetMetadataAsync(datasetName, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            if (metadata != null)
            {
                AddMetadataToIdCache(metadata);
                return metadata.FieldDefinitions
                    .Where(fd => !fd.IsMeasurement)
                    .Where(fd => fd.Name != "Attachments")
                    .Select(fd => ConvertFieldDefinitionToPropertyDefinition(fd)).ToList();
            }
            return new List<PropertyDefinitionWithId>();
        }

        /// <summary>
        /// Property definitions carry no reference information in the stored schema, so
        /// ReferenceInformation is always empty here.
        /// </summary>
        private PropertyDefinitionWithId ConvertFieldDefinitionToPropertyDefinition(KS6800A.FieldDefinition? fieldDefinition)
        {
            if (fieldDefinition == null)
            {
                return null;
            }
            return new PropertyDefinitionWithId()
            {
                Group = ExtractGroup(fieldDefinition.Name),
                Name = ExtractName(fieldDefinition.Name),
                Id = _fieldDefinitionsCache.GetIdFromName(fieldDefinition.Name),
                PropertyType = ConvertFieldTypeToPropertyType(fieldDefinition.FieldType),
                ReferenceInformation = string.Empty
            };
        }

        /// <see cref="IMeasurementRepositoryClient.GetPropertyDefinitionByNameAsync(int, string, string?, CancellationToken?)"/>
        public async Task<PropertyDefinitionWithId> GetPropertyDefinitionByNameAsync(int datasetId, string propertyDefinitionName, string? propertyDefinitionGroup = null, CancellationToken? cancellationToken = null)
        {
            var definitions = await GetPropertyDefinitionsAsync(datasetId, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // Same matching as the measurement lookup: case-insensitive names, and a null group
            // accepts any group.
            return definitions.FirstOrDefault(md => md.Name.ToLower() == propertyDefinitionName.ToLower() && (propertyDefinitionGroup == null || md.Group?.ToLower() == propertyDefinitionGroup.ToLower()));
        }


        /// <see cref="IMeasurementRepositoryClient.GetVersionAsync"/>
        public Task<string> GetVersionAsync(CancellationToken? cancellationToken = null)
        {
            return BasicGet<string>("configuration/version", cancellationToken);
        }



        /// <see cref="IMeasurementRepositoryClient.CreateUpdateDatasetAsync"/>
        public async Task<DatasetUploadResponse> CreateUpdateDatasetAsync(DatasetUploadRequest request, CancellationToken? cancellationToken = null)
        {
            // Attachments are uploaded first because the converted request embeds the link object
            // returned for each attachment.
            var attachmentLinksMap = await UploadAttachmentsAsync(request.Attachments, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);

            KS6800A.DatasetUploadRequest newRequest = ConvertDatasetUploadRequest(request, attachmentLinksMap);
            await _dfdbClient.CreateUpdateDatasetAsync(newRequest, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);

            // Convert response back to the legacy format
            Dataset ds = await GetDatasetByNameAsync(request.DatasetName, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // Each of these two calls fetches the dataset metadata again, so one upload costs
            // three metadata reads after the post.
            List<MeasurementDefinitionWithId>? measurements = await GetMeasurementDefinitionsAsync(ds.Id, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            List<PropertyDefinitionWithId>? properties = await GetPropertyDefinitionsAsync(ds.Id, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
            // ParseErrors is always an empty list, because no parse errors are gathered from the
            // service here.
            return new DatasetUploadResponse()
            {
                Dataset = ds,
                MeasurementDefinitions = measurements,
                PropertyDefinitions = properties,
                ParseErrors = new List<ParseError>()
            };
        }

        /// <summary>
        /// Upload the attachments that were included as Attachments on a request.
        /// Uploads are through the Attachments Service.
        /// </summary>
        private async Task<Dictionary<int, JObject>> UploadAttachmentsAsync(List<Attachment> attachments, CancellationToken? cancellationToken)
        {
            // Keyed by each attachment's ReferenceId; a duplicate id keeps the link of the last
            // upload, and an empty list yields an empty map.
            var result = new Dictionary<int, JObject>();
            // Uploads run one after another, not in parallel, in the order of the list.
            foreach (var attachment in attachments)
            {
                JObject link = await UploadAttachmentAsync(attachment, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
                result[attachment.ReferenceId] = link;
            }
            return result;
        }

        /// <summary>
        /// Upload a single attachment to the Attachments Service.
        /// If the upload was sucessful, a link object is returned that can be embedded (as a property)
        /// into a request that posts measurements and properties to the MRS.
        /// </summary>
        private async Task<JObject> UploadAttachmentAsync(Attachment attachment, CancellationToken? cancellationToken)
        {
            // The supplier creates a new stream per upload, and the using block disposes it once
            // the upload finishes or throws.
            using (Stream stream = attachment.StreamSupplier.Invoke())
            {
                AttachmentRecord record = await _attachmentsClient.UploadAttachmentAsync(stream, cancellationToken).ConfigureAwait(ContinueOnCapturedContext);
                return AttachmentRecordToLink(record);
            }
        }

        /// <summary>
        /// Convert an attachment record (from the AttachmentsService) to the link dictionary that gets sent to 
        /// the MeasurementRepositoryService.
        /// </summary>
        /// <param name="record">The record to convert.</param>
        /// <returns>The corresponding link.</returns>
        private JObject AttachmentRecordToLink(AttachmentRecord record)
        {
            // For a record of 2048 bytes the link name is "2048 bytes" and the href ends in
            // "/attachments/" followed by the record id.
            var description = $"{record.TotalBytes} bytes";
            var href = $"{BaseUrl}/attachments/{record.Id}";
            var link = new LinkMeasurement()
            {
                Name = description,
                Href = href
            };
            return link.ToJObject();
        }


        /// <summary>
        /// Convert from a legacy DatasetUploadRequest into a "new format" DatasetUploadRequest
        /// </summary>
        /// <param name="oldRequest">The old-style request.</param>
        /// <param name="attachmentLinksMap">Map from referenceId to attachment record.</param>
        private KS6800A.DatasetUploadRequest ConvertDatasetUploadRequest(DatasetUploadRequest oldRequest, Dictionary<int, JObject> attachmentLinksMap)
        {
            KS6800A.DatasetUploadRequest result = new()
            {
                DatasetName = oldRequest.DatasetName,
                FailOnError = oldRequest.FailOnError,
                FieldDefinitions = new List<KS6800A.FieldDefinition>(),
                MeasurementEvents = new List<KS6800A.MeasurementEvent>()
            };
            // The link field definition is only sent when at least one attachment was uploaded, so
            // uploads without attachments leave the schema untouched.
            if (attachmentLinksMap.Count > 0)
            {
                // Ensure the factory/mrs schema knows that the Attachment field is a link field type (it might not be the first time a dataset is uploaded)
                result.FieldDefinitions.Add(new KS6800A.FieldDefinition()
                {
                    Name = "Attachments",
                    Configuration = new JObject(),
                    FieldType = "link",
                    IsIndex = false,
                    IsMeasurement = false
                });
            }




            foreach (var oldMeasurementDef in oldRequest.MeasurementDefinitions)
            {
                // A non-null configuration is the caller's own JObject, so adding
                // referenceInformation below changes that object too.
                JObject configuration = oldMeasurementDef.Configuration;
                if (configuration == null)
                {
                    configuration = new JObject();
                }
                // Reference information is escaped before it is stored, and
                // ConvertFieldDefinitionToMeasurementDefinition unescapes it on read.
                if (!string.IsNullOrEmpty(oldMeasurementDef.ReferenceInformation))
                {
                    // Encode referenceInformation into the measurement's configuration
                    configuration["referenceInformation"] = Uri.EscapeDataString(oldMeasurementDef.ReferenceInformation);
                }
                result.FieldDefinitions.Add(new KS6800A.FieldDefinition()
                {
                    Name = ConvertName(oldMeasurementDef.Group, oldMeasurementDef.Name),
                    FieldType = ConvertMeasurementTypeToFieldType(oldMeasurementDef.MeasurementType),
                    IsIndex = false,
                    IsMeasurement = true,
                    Configuration = configuration
                });
            }

            // Property definitions always get an empty configuration, since no per-property
            // settings are carried across.
            foreach (var oldPropertyDef in oldRequest.PropertyDefinitions)
            {
                result.FieldDefinitions.Add(new KS6800A.FieldDefinition()
                {
                    Name = ConvertName(oldPropertyDef.Group, oldPropertyDef.Name),                    
                    FieldType = ConvertPropertyTypeToFieldType(oldPropertyDef.PropertyType),
                    IsIndex = false,
                    IsMeasurement = false,
                    Configuration = new JObject()
                });
            }

            foreach (var oldMeasurementEvent in oldRequest.MeasurementEvents)
            {
                KS6800A.MeasurementEvent newEvent = new()
                {
                    FieldValues = new List<KS6800A.FieldValue>()
                };
                foreach (var oldMeasurement in oldMeasurementEvent.Measurements)
                {
                    // Measurement values are reduced to their bare number by
                    // ConvertMeasurementValue, while property values are passed through as
                    // strings.
                    newEvent.FieldValues.Add(new KS6800A.FieldValue()
                    {
                        FieldName = ConvertName(oldMeasurement.MeasurementDefinitionGroup, oldMeasurement.MeasurementDefinitionName),
                        Value = ConvertMeasurementValue(oldMeasurement.Value)
                    });
                }
                foreach (var oldProperty in oldMeasurementEvent.Properties)
                {
                    newEvent.FieldValues.Add(new KS6800A.FieldValue()
                    {
                        FieldName = ConvertName(oldProperty.PropertyDefinitionGroup, oldProperty.PropertyDefinitionName),
                        Value = oldProperty.Value
                    });
                }
                // Only the first attachment reference of an event is sent; its id must be a key in
                // the uploaded links map, or the dictionary lookup throws KeyNotFoundException.
                if (oldMeasurementEvent.AttachmentReferences.Count > 0)
                {
                    // We only support 1 attachment per measurement
                    int referenceId = oldMeasurementEvent.AttachmentReferences[0];
                    newEvent.FieldValues.Add(new KS6800A.FieldValue()
                    {
                        FieldName = "Attachments",
                        Value = attachmentLinksMap[referenceId]
                    });
                }
                result.MeasurementEvents.Add(newEvent);
            }

            return result;
        }

        /// <summary>
        /// Convert a measurement value (often of the form {unit: "V", value:1.23}) into
        /// a bare-bones JToken (suitable for the serialize FieldValue.Value)
        /// </summary>
        /// <param name="value">The raw measurement value to convert.</param>
        private JToken ConvertMeasurementValue(JObject value)
        {
            // Only the "value" member is read, so {unit: "V", value: 1.23} becomes the token for
            // 1.23 and the unit is not carried into the new field value.
            JToken? valueToken = value.GetValue("value");
            if (valueToken != null)
            {
                return DoubleFieldValue.FromJToken(valueToken).ToJToken();
            }
            // A measurement object with no "value" member fails the whole conversion before
            // anything is posted.
            throw new Exception($"Unrecognized measurement value: {value}");
        }


        /// <summary>
        /// Convert a measurement group/name into a single field definition name that may
        /// contain a single ':' inside of it and both group and name are URL escaped.
        /// </summary>
        /// <param name="group">The measurement group name</param>
        /// <param name="name">The measurement name</param>
        private string ConvertName(string? group, string name)
        {
            // A null, empty or whitespace group yields just the escaped name, so "Vout" with no
            // group becomes "Vout" and has no group when read back.
            if (string.IsNullOrWhiteSpace(group)) {
                return Uri.EscapeDataString(name);
            }
            // Escaping both parts keeps the colon unique: group "Rx" and name "Eye Height" become
            // "Rx:Eye%20Height".
            return Uri.EscapeDataString(group) + ":" + Uri.EscapeDataString(name);
        }

        private string ConvertMeasurementTypeToFieldType(string measurementType)
        {
            // Matching is case-insensitive on the input, so "Scalar" and "scalar" both map to
            // "double"; every other type passes through unchanged.
            if (measurementType.ToLowerInvariant() == MeasurementTypes.Scalar)
            {
                // Even though all measurement magnitudes are sent as a 'double'
                // we call the field type 'scalar' instead of 'double'
                return "double";
            }
            // for eye/constellation/waveform types
            return measurementType;
        }

        private string ConvertFieldTypeToMeasurementType(string fieldType)
        {
            // Inverse of ConvertMeasurementTypeToFieldType, so a scalar definition round-trips
            // through the "double" field type.
            if (fieldType.ToLowerInvariant() == "double")
            {
                // Even though all measurement magnitudes are sent as a 'double'
                // we call the field type 'scalar' instead of 'double'
                return MeasurementTypes.Scalar;
            }
            // for eye/constellation/waveform types
            return fieldType;
        }


        private string ConvertPropertyTypeToFieldType(PropertyType propertyType)
        {
            // Each legacy property type has exactly one field type here, and any value outside the
            // six cases throws.
            switch (propertyType)
            {
                case PropertyType.Boolean:
                    return "bool";
                case PropertyType.DateTime:
                    return "timestamp";
                case PropertyType.Decimal:
                    return "double"; // could also use float32
                case PropertyType.Integer:
                    return "int32"; // could be 16 or 64
                case PropertyType.Text:
                    return "string8";
                case PropertyType.Version:
                    return "version";
                default:
                    throw new Exception($"Unrecognized propropertyType {propertyType}");
            }
        }

        private PropertyType ConvertFieldTypeToPropertyType(string fieldType)
        {
            // Matching is exact and case-sensitive; every integer width collapses to Integer, so
            // an "int64" field read here and uploaded again becomes "int32".
            switch (fieldType)
            {
                case "bool":
                    return PropertyType.Boolean;
                case "timestamp":
                    return PropertyType.DateTime;
                case "double":
                case "float":
                    return PropertyType.Decimal;
                case "unsignedInt8":
                case "unsignedInt16":
                case "unsignedInt32":
                case "unsignedInt64":
                case "int8":
                case "int16":
                case "int32":
                case "int64":
                    return PropertyType.Integer;
                case "string8":
                    return PropertyType.Text;
                case "version":
                    return PropertyType.Version;
                // Any other field type, such as the "link" type of the Attachments field, throws
                // rather than returning a default.
                default:
                    throw new Exception($"Cannot convert new field type {fieldType} to a legacy property type");
            }
        }


        /// <see cref="IMeasurementRepositoryClient.LogoutAsync"/>
        public Task LogoutAsync(CancellationToken? cancellationToken = null)
        {
            // Completes at once, since LoginAsync keeps no session to end.
            return Task.WhenAll();
        }

    }
}
