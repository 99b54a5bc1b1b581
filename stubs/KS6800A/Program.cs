// Stand-in for the Keysight KS6800A measurement repository server, which cannot be had here.
// A small in-memory ASP.NET Core minimal API that serves only the routes the 001 clients call
// (base /api), doing the work on what it is sent. Dataset and field names match without regard to case,
// as the clients' name caches keep them in lower case. Start it on loopback:
//   dotnet run --project stubs/KS6800A -- --urls http://127.0.0.1:5080
using System.Globalization;
using Keysight.KS6800A;
using Keysight.N8844A;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LegacyDataset = Keysight.N8844A.Dataset;
using LegacyUploadRequest = Keysight.N8844A.DatasetUploadRequest;
using UploadRequest = Keysight.KS6800A.DatasetUploadRequest;

namespace Keysight.KS6800A.Stub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var store = new Store();
            var api = app.MapGroup("/api");

            api.MapGet("configuration/version", () => Json(typeof(Program).Assembly.GetName().Version.ToString(3)));
            api.MapGet("utility/users", () => Json(new User { Id = Environment.UserName, Groups = UserGroups(Environment.UserName) }));
            api.MapGet("datasets", () => store.Locked(() => Json(store.Datasets.Select(Store.Summary))));
            api.MapPut("datasets", async (HttpRequest r) => { var request = await Read<UploadRequest>(r); return store.Locked(() => { store.Upload(request); return Results.Ok(); }); });
            api.MapGet("datasets/{name}/metadata", (string name) => store.Locked(() => Json(store.Metadata(name))));
            api.MapDelete("datasets/{name}", (string name) => store.Locked(() => { store.Datasets.Remove(store.ByName(name)); return Results.Ok(); }));
            api.MapPost("datasets/{name}/measurements/exist", async (string name, HttpRequest r) => { var request = await Read<LoadRequest>(r); return store.Locked(() => Json(store.ByName(name).Events.Any(e => Store.Matches(e, request.GlobalFilter)))); });
            api.MapPost("attachments", async (HttpRequest r) => { var body = new MemoryStream(); await r.Body.CopyToAsync(body); return store.Locked(() => Json(store.AddAttachment(body.Length))); });

            // Legacy routes, called by the N8844A ExtendedClient.
            api.MapGet("datasets/{id:int}/measurements", (int id) => store.Locked(() => Json(store.Measurements(store.ById(id)))));
            api.MapGet("datasets/{id:int}/measurement-definitions/group", (int id) => store.Locked(() => Json(store.ById(id).Fields.Where(f => f.Definition.IsMeasurement).Select(Store.ToMeasurementDefinition)
                .GroupBy(d => d.Group ?? string.Empty).Select(g => new Dictionary<string, List<MeasurementDefinitionWithId>> { [g.Key] = g.ToList() }))));
            api.MapGet("datasets/portable/{id:int}", (int id) => store.Locked(() => Json(store.Export(store.ById(id)))));
            api.MapPost("datasets/portable", async (HttpRequest r) => { var portable = await Read<PortableDataset>(r); return store.Locked(() => Json(store.Import(portable))); });
            api.MapPost("datasets/merge", async (HttpRequest r) => { var pair = await Read<DatasetMergePair>(r); return store.Locked(() => { store.Merge(pair); return Results.Ok(); }); });
            api.MapGet("attachments/all-info", () => store.Locked(() => Json(store.Attachments.Select(a => new LegacyAttachment { Id = a.Key, Size = a.Value }))));
            api.MapGet("attachments/{measurementId:int}/info-list", (int measurementId) => store.Locked(() => Json(store.AttachmentsOf(store.EventOf(measurementId)))));
            api.MapDelete("attachments/{measurementId:int}/detach", (int measurementId) => store.Locked(() => { store.EventOf(measurementId).Values.Remove(Store.AttachmentsField); return Results.Ok(); }));
            api.MapDelete("attachments/{attachmentId:int}/delete", (int attachmentId) => store.Locked(() => { store.DeleteAttachment(attachmentId); return Results.Ok(); }));
            api.MapGet("url-favorites/{id:int}", (int id) => store.Locked(() => Json(store.Favorites.TryGetValue(id, out var favorite) ? favorite : throw new KeyNotFoundException($"No URL favorite {id}"))));
            api.MapPost("url-favorites", async (HttpRequest r) => { var favorite = await Read<UrlFavorites>(r); return store.Locked(() => Json(store.AddFavorite(favorite))); });
            return app;
        }

        private static IResult Json(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json");
        }

        private static async Task<T> Read<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        private static List<string> UserGroups(string user)
        {
            return File.Exists("/etc/group")
                ? File.ReadLines("/etc/group").Select(l => l.Split(':')).Where(p => p.Length > 3 && p[3].Split(',').Contains(user)).Select(p => p[0]).ToList()
                : new List<string>();
        }
    }

    public class StoredField
    {
        public int Id;
        public FieldDefinition Definition;
    }

    public class StoredEvent
    {
        public Dictionary<string, JToken> Values = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, int> MeasurementIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }

    public class StoredDataset
    {
        public int Id;
        public string Name;
        public List<StoredField> Fields = new List<StoredField>();
        public List<StoredEvent> Events = new List<StoredEvent>();

        public StoredField Field(string name)
        {
            return Fields.FirstOrDefault(f => string.Equals(f.Definition.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Store
    {
        public const string AttachmentsField = "Attachments";

        private static readonly Dictionary<PropertyType, string> FieldTypes = new Dictionary<PropertyType, string>
        {
            [PropertyType.Boolean] = "bool", [PropertyType.DateTime] = "timestamp", [PropertyType.Decimal] = "double",
            [PropertyType.Integer] = "int32", [PropertyType.Text] = "string8", [PropertyType.Version] = "version"
        };

        private int _nextDatasetId = 1, _nextFieldId = 1, _nextMeasurementId = 1, _nextAttachmentId = 1, _nextFavoriteId = 1;

        public List<StoredDataset> Datasets = new List<StoredDataset>();
        public Dictionary<int, long> Attachments = new Dictionary<int, long>();
        public Dictionary<int, UrlFavorites> Favorites = new Dictionary<int, UrlFavorites>();

        public IResult Locked(Func<IResult> handler)
        {
            try
            {
                lock (this)
                {
                    return handler();
                }
            }
            catch (KeyNotFoundException e)
            {
                return Results.NotFound(e.Message);
            }
            catch (ArgumentException e)
            {
                return Results.BadRequest(e.Message);
            }
        }

        public StoredDataset ByName(string name)
        {
            return Datasets.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException($"No dataset named {name}");
        }

        public StoredDataset ById(int id)
        {
            return Datasets.FirstOrDefault(d => d.Id == id) ?? throw new KeyNotFoundException($"No dataset with the id {id}");
        }

        public StoredEvent EventOf(int measurementId)
        {
            return Datasets.SelectMany(d => d.Events).FirstOrDefault(e => e.MeasurementIds.ContainsValue(measurementId))
                ?? throw new KeyNotFoundException($"No measurement with the id {measurementId}");
        }

        public static Keysight.KS6800A.Dataset Summary(StoredDataset dataset)
        {
            return new Keysight.KS6800A.Dataset { Name = dataset.Name, Permission = "Administer", Type = "standard", MeasurementCount = dataset.Events.Count };
        }

        public DatasetMetadata Metadata(string name)
        {
            var dataset = ByName(name);
            return new DatasetMetadata { Dataset = Summary(dataset), FieldDefinitions = dataset.Fields.Select(f => f.Definition).ToList() };
        }

        /// <summary>Creates the dataset when new, adds the field definitions it lacks and appends the events.</summary>
        public void Upload(UploadRequest request)
        {
            var dataset = Datasets.FirstOrDefault(d => string.Equals(d.Name, request.DatasetName, StringComparison.OrdinalIgnoreCase)) ?? new StoredDataset { Name = request.DatasetName };
            var known = dataset.Fields.Select(f => f.Definition.Name).Concat(request.FieldDefinitions.Select(f => f.Name)).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var undefined = request.MeasurementEvents.SelectMany(e => e.FieldValues).FirstOrDefault(v => !known.Contains(v.FieldName));
            if (undefined != null)
            {
                throw new ArgumentException($"The field {undefined.FieldName} is not defined in the dataset {request.DatasetName}");
            }
            if (!Datasets.Contains(dataset))
            {
                dataset.Id = _nextDatasetId++;
                Datasets.Add(dataset);
            }
            foreach (var definition in request.FieldDefinitions)
            {
                AddField(dataset, definition);
            }
            foreach (var measurementEvent in request.MeasurementEvents)
            {
                AddEvent(dataset, measurementEvent.FieldValues.Select(v => (v.FieldName, v.Value)));
            }
        }

        private StoredField AddField(StoredDataset dataset, FieldDefinition definition)
        {
            var field = dataset.Field(definition.Name);
            if (field == null)
            {
                definition.Configuration ??= new JObject();
                field = new StoredField { Id = _nextFieldId++, Definition = definition };
                dataset.Fields.Add(field);
            }
            return field;
        }

        private void AddEvent(StoredDataset dataset, IEnumerable<(string Name, JToken Value)> values)
        {
            var stored = new StoredEvent();
            foreach (var (name, value) in values)
            {
                stored.Values[name] = value;
                if (dataset.Field(name).Definition.IsMeasurement)
                {
                    stored.MeasurementIds[name] = _nextMeasurementId++;
                }
            }
            dataset.Events.Add(stored);
        }

        /// <summary>Evaluates a globalFilter: "$and" of conditions, {field: value} and {field: {"$exists": bool}}.</summary>
        public static bool Matches(StoredEvent measurementEvent, JObject filter)
        {
            foreach (var condition in filter?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var present = measurementEvent.Values.TryGetValue(condition.Name, out var value);
                bool match;
                if (condition.Name == "$and")
                {
                    match = condition.Value.Children<JObject>().All(c => Matches(measurementEvent, c));
                }
                else if (condition.Value is JObject operation && operation["$exists"] != null)
                {
                    match = present == operation["$exists"].Value<bool>();
                }
                else
                {
                    match = present && Text(value) == Text(condition.Value);
                }
                if (!match)
                {
                    return false;
                }
            }
            return true;
        }

        private static string Text(JToken token)
        {
            return token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
        }

        public AttachmentRecord AddAttachment(long size)
        {
            var id = _nextAttachmentId++;
            Attachments[id] = size;
            return new AttachmentRecord { Id = id, TotalBytes = (int)size };
        }

        private static int? AttachmentId(StoredEvent measurementEvent)
        {
            return measurementEvent.Values.TryGetValue(AttachmentsField, out var link) && link is JObject
                ? int.Parse(link["href"].Value<string>().Split('/').Last())
                : null;
        }

        public List<LegacyAttachment> AttachmentsOf(StoredEvent measurementEvent)
        {
            var id = AttachmentId(measurementEvent);
            return id != null && Attachments.TryGetValue(id.Value, out var size)
                ? new List<LegacyAttachment> { new LegacyAttachment { Id = id, Size = size } }
                : new List<LegacyAttachment>();
        }

        public void DeleteAttachment(int attachmentId)
        {
            if (!Attachments.Remove(attachmentId))
            {
                throw new KeyNotFoundException($"No attachment with the id {attachmentId}");
            }
            foreach (var measurementEvent in Datasets.SelectMany(d => d.Events).Where(e => AttachmentId(e) == attachmentId))
            {
                measurementEvent.Values.Remove(AttachmentsField);
            }
        }

        public UrlFavorites AddFavorite(UrlFavorites favorite)
        {
            favorite.Id = _nextFavoriteId++;
            Favorites[favorite.Id.Value] = favorite;
            return favorite;
        }

        // Legacy (N8844A) views of the stored data: "group:name" field names, both parts URL escaped.

        private static (string Group, string Name) LegacyName(string fieldName)
        {
            var index = fieldName.IndexOf(':');
            return index < 0
                ? (null, Uri.UnescapeDataString(fieldName))
                : (Uri.UnescapeDataString(fieldName.Substring(0, index)), Uri.UnescapeDataString(fieldName.Substring(index + 1)));
        }

        private static string FieldName(string group, string name)
        {
            return string.IsNullOrWhiteSpace(group) ? Uri.EscapeDataString(name) : Uri.EscapeDataString(group) + ":" + Uri.EscapeDataString(name);
        }

        public static MeasurementDefinitionWithId ToMeasurementDefinition(StoredField field)
        {
            var (group, name) = LegacyName(field.Definition.Name);
            var referenceInformation = field.Definition.Configuration["referenceInformation"];
            return new MeasurementDefinitionWithId
            {
                Id = field.Id, Group = group, Name = name, Configuration = field.Definition.Configuration,
                MeasurementType = field.Definition.FieldType == "double" ? MeasurementTypes.Scalar : field.Definition.FieldType,
                ReferenceInformation = referenceInformation == null ? null : Uri.UnescapeDataString(referenceInformation.Value<string>())
            };
        }

        private static PropertyDefinitionWithId ToPropertyDefinition(StoredField field)
        {
            var (group, name) = LegacyName(field.Definition.Name);
            var type = field.Definition.FieldType;
            return new PropertyDefinitionWithId
            {
                Id = field.Id, Group = group, Name = name,
                PropertyType = type.Contains("int", StringComparison.OrdinalIgnoreCase) ? PropertyType.Integer
                    : type == "float" ? PropertyType.Decimal : FieldTypes.First(t => t.Value == type).Key
            };
        }

        private static IEnumerable<StoredField> PropertyFields(StoredDataset dataset)
        {
            return dataset.Fields.Where(f => !f.Definition.IsMeasurement && f.Definition.Name != AttachmentsField);
        }

        private static JObject ValueObject(JToken value)
        {
            return value as JObject ?? new JObject { ["value"] = value };
        }

        private static JToken StoredValue(JObject value)
        {
            return value.Count == 1 && value["value"] is JValue plain ? plain : value;
        }

        private static List<Property> Properties(StoredDataset dataset, StoredEvent measurementEvent)
        {
            return PropertyFields(dataset).Where(f => measurementEvent.Values.ContainsKey(f.Definition.Name)).Select(f =>
            {
                var (group, name) = LegacyName(f.Definition.Name);
                return new Property { PropertyDefinitionGroup = group, PropertyDefinitionName = name, Value = Text(measurementEvent.Values[f.Definition.Name]) };
            }).ToList();
        }

        public List<MeasurementWithId> Measurements(StoredDataset dataset)
        {
            return dataset.Events.SelectMany(e => e.MeasurementIds.Select(m =>
            {
                var (group, name) = LegacyName(m.Key);
                var attachments = AttachmentsOf(e);
                return new MeasurementWithId
                {
                    Id = m.Value, MeasurementDefinitionGroup = group, MeasurementDefinitionName = name, Value = ValueObject(e.Values[m.Key]),
                    Properties = Properties(dataset, e),
                    AttachmentInfo = new AttachmentInfo { NumberOfAttachments = attachments.Count, TotalNumberOfBytes = attachments.Sum(a => a.Size) }
                };
            })).ToList();
        }

        public PortableDataset Export(StoredDataset dataset)
        {
            var portable = new PortableDataset { Name = dataset.Name };
            dataset.Fields.Where(f => f.Definition.IsMeasurement).Select(ToMeasurementDefinition).ToList().ForEach(portable.MeasurementDefinitions.Add);
            PropertyFields(dataset).Select(ToPropertyDefinition).ToList().ForEach(portable.PropertyDefinitions.Add);
            foreach (var measurement in Measurements(dataset))
            {
                portable.PortableMeasurements.Add(new PortableMeasurement
                {
                    MeasurementDefinitionName = measurement.MeasurementDefinitionName,
                    Properties = new(measurement.Properties.Select(p => new PortableProperty { Name = p.PropertyDefinitionName, Group = p.PropertyDefinitionGroup, Value = p.Value })),
                    Value = new List<JObject> { measurement.Value }
                });
            }
            return portable;
        }

        /// <summary>Stores a portable dataset under its name as a new dataset; one event for each portable measurement.</summary>
        public LegacyDataset Import(PortableDataset portable)
        {
            if (Datasets.Any(d => string.Equals(d.Name, portable.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException($"A dataset named {portable.Name} already exists");
            }
            var request = new UploadRequest { DatasetName = portable.Name };
            foreach (var definition in portable.MeasurementDefinitions)
            {
                var configuration = definition.Configuration ?? new JObject();
                if (!string.IsNullOrEmpty(definition.ReferenceInformation))
                {
                    configuration["referenceInformation"] = Uri.EscapeDataString(definition.ReferenceInformation);
                }
                request.FieldDefinitions.Add(new FieldDefinition
                {
                    Name = FieldName(definition.Group, definition.Name), IsMeasurement = true, Configuration = configuration,
                    FieldType = definition.MeasurementType.ToLowerInvariant() == MeasurementTypes.Scalar ? "double" : definition.MeasurementType
                });
            }
            foreach (var definition in portable.PropertyDefinitions)
            {
                request.FieldDefinitions.Add(new FieldDefinition { Name = FieldName(definition.Group, definition.Name), FieldType = FieldTypes[definition.PropertyType] });
            }
            foreach (var measurement in portable.PortableMeasurements)
            {
                var definition = portable.MeasurementDefinitions.First(d => d.Name == measurement.MeasurementDefinitionName);
                var measurementEvent = new Keysight.KS6800A.MeasurementEvent();
                measurementEvent.FieldValues.Add(new FieldValue { FieldName = FieldName(definition.Group, definition.Name), Value = StoredValue(measurement.Value.First()) });
                measurementEvent.FieldValues.AddRange((measurement.Properties ?? new()).Select(p => new FieldValue { FieldName = FieldName(p.Group, p.Name), Value = p.Value }));
                request.MeasurementEvents.Add(measurementEvent);
            }
            Upload(request);
            var dataset = ByName(portable.Name);
            return new LegacyDataset { Id = dataset.Id, Name = dataset.Name };
        }

        /// <summary>Adds the source's events to the destination, mapping each source field through its type merge pair.</summary>
        public void Merge(DatasetMergePair pair)
        {
            var source = ById((int)pair.DatasetToMergeId);
            var destination = ById((int)pair.DestinationDatasetId);
            var typePairs = (pair.MeasurementTypeMergePairs ?? new()).Select(p => (p.MeasurementTypeToMergeId, p.DestinationMeasurementTypeId, p.SourceMetadataOverwritesDestination))
                .Concat((pair.PropertyTypeMergePairs ?? new()).Select(p => (p.PropertyTypeToMergeId, p.DestinationPropertyTypeId, p.SourceMetadataOverwritesDestination)));
            var targets = new Dictionary<string, string>();
            foreach (var (sourceId, destinationId, overwrite) in typePairs)
            {
                var sourceField = source.Fields.FirstOrDefault(f => f.Id == sourceId) ?? throw new KeyNotFoundException($"No field {sourceId} in the dataset {source.Name}");
                var destinationField = destinationId == null
                    ? AddField(destination, JObject.FromObject(sourceField.Definition).ToObject<FieldDefinition>())
                    : destination.Fields.FirstOrDefault(f => f.Id == destinationId) ?? throw new KeyNotFoundException($"No field {destinationId} in the dataset {destination.Name}");
                if (overwrite)
                {
                    destinationField.Definition.Configuration = (JObject)sourceField.Definition.Configuration.DeepClone();
                }
                targets[sourceField.Definition.Name] = destinationField.Definition.Name;
            }
            foreach (var measurementEvent in source.Events.ToList())
            {
                AddEvent(destination, measurementEvent.Values
                    .Select(v => (Name: targets.TryGetValue(v.Key, out var target) ? target : destination.Field(v.Key)?.Definition.Name, Value: v.Value.DeepClone()))
                    .Where(v => v.Name != null));
            }
        }
    }
}
