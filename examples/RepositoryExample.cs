// 001: upload a dataset to a measurement repository and read it back.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CygnetPerformanceTests;
using Keysight.Kcs;
using Keysight.N8844A;

namespace Examples
{
    public static class RepositoryExample
    {
        public static async Task Run(string baseUrl)
        {
            // Properties and measurements are recorded on the builder first, then Build turns them
            // into one request.
            var builder = new UploadRequestBuilder("Example bench");
            builder.RecordTextProperty("Station", "DUT-7");
            builder.RecordIntegerProperty("Lot", 42);
            // This overload takes a group before the name; the next call records a measurement
            // with no group.
            builder.RecordScalarMeasurement("Power", "Output power", -10, 10, "dBm", 3.5);
            builder.RecordScalarMeasurement("Frequency", 0, 1e9, "Hz", 2.4e8);
            var request = builder.Build();
            // The content is given as a factory, so each call makes a fresh stream over the same
            // bytes.
            request.Attachments.Add(new Attachment(1, "log.txt", () => new MemoryStream(Encoding.UTF8.GetBytes("measured on DUT-7"))));
            // Links the first measurement event to the attachment by the id 1 given above; Build
            // must have produced at least one event.
            request.MeasurementEvents[0].AttachmentReferences.Add(1);

            var client = await new AuthClient(baseUrl).CreateMeasurementRepositoryClientAsync();
            var response = await client.CreateUpdateDatasetAsync(request);
            // The stored dataset's id scopes every definition lookup and query below.
            var id = response.Dataset.Id;

            foreach (var dataset in await client.GetDatasetsAsync())
            {
                Console.WriteLine($"dataset {dataset.Id}: {dataset.Name}");
            }
            foreach (var definition in await client.GetMeasurementDefinitionsAsync(id))
            {
                Console.WriteLine($"measurement definition {definition.Id}: {definition.Group}/{definition.Name} ({definition.MeasurementType}) {definition.Configuration.ToString(Newtonsoft.Json.Formatting.None)}");
            }
            foreach (var definition in await client.GetPropertyDefinitionsAsync(id))
            {
                Console.WriteLine($"property definition {definition.Id}: {definition.Name} ({definition.PropertyType})");
            }
            var station = await client.GetPropertyDefinitionByNameAsync(id, "Station");
            var power = await client.GetMeasurementDefinitionByNameAsync(id, "Output power");
            // One answer per key value, in the order given, so index 0 is DUT-7 and index 1 is
            // DUT-8.
            var exists = await client.QueryForMeasurementExistenceByKeyAsync(id, power.Id, station.Id, new[] { "DUT-7", "DUT-8" });
            Console.WriteLine($"Output power measured on DUT-7: {exists[0]}, on DUT-8: {exists[1]}");
            var user = await client.GetCurrentUserAsync();
            Console.WriteLine($"current user: {user.Id} ({string.Join(", ", user.Groups)})");
            var capabilities = await client.GetMeasurementRepositoryCapabilities();
            // Asks the capabilities about eye diagrams, a type this dataset does not record.
            Console.WriteLine($"repository version {capabilities.Version}, handles eye diagrams: {capabilities.CanHandleMeasurementType("eye")}");

            // A second client on the same base URL, used for export and URL favourites.
            var extended = new ExtendedClient(baseUrl);
            var portable = await extended.ExportDatasetAsync(id);
            // Each exported measurement prints the value field of its first value entry.
            Console.WriteLine($"exported {portable.Name}: " + string.Join(", ", portable.PortableMeasurements.Select(m => $"{m.MeasurementDefinitionName} = {m.Value[0]["value"]}")));
            // The timestamp is taken in UTC, not local time.
            var favorite = await extended.AddAnUrl(new UrlFavorites { Url = baseUrl + "/api/datasets", TimeStamp = DateTime.UtcNow });
            // The id comes back nullable, and Value throws if the server returned none.
            Console.WriteLine($"URL favourite {favorite.Id}: {(await extended.GetFavoriteUrl(favorite.Id.Value)).Url}");
        }
    }
}
