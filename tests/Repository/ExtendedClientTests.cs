/*
 * Drives one extended client through a whole dataset life cycle on the shared in-process server.
 * It uploads a dataset with an attachment, exports it and imports the export under a new name,
 * then merges the source into that copy. Last it works with the attachment and a URL favorite.
 * Each step uses ids from the results of an earlier step, so the steps must run in this order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Keysight.N8844A;
using Xunit;

namespace Tests.Repository
{
    public class ExtendedClientTests : IClassFixture<RepositoryServer>
    {
        private readonly RepositoryServer _server;

        public ExtendedClientTests(RepositoryServer server)
        {
            _server = server;
        }

        [Fact]
        public async Task ExtendedClientExportsImportsMergesAndManagesAttachments()
        {
            // Legacy ids are the server's; on this fresh server the client's first dataset id matches it.
            var extended = new ExtendedClient(_server.BaseUrl);
            // The shared helpers record Station DUT-7, Lot 42, Output power and Frequency, and
            // Attach links a text file to the first event.
            var request = RepositoryClientTests.Request(RepositoryClientTests.NewName());
            RepositoryClientTests.Attach(request, "attached");
            var sourceId = (await extended.CreateUpdateDatasetAsync(request)).Dataset.Id;

            var portable = await extended.ExportDatasetAsync(sourceId);
            Assert.Equal(2, portable.PortableMeasurements.Count);
            Assert.Contains(portable.PortableMeasurements[0].Properties, p => p.Name == "Station" && p.Value == "DUT-7");
            portable.Name = RepositoryClientTests.NewName();
            var imported = await extended.ImportDatasetAsync(portable);
            Assert.Equal(portable.Name, imported.Name);
            Assert.Equal(2, (await extended.GetAllMeasurementsAsync(imported.Id)).Count);
            var groups = await extended.GetGroupedMeasurementDefinitionsAsync(imported.Id);
            // Flattened, exactly one group entry has the key Power, and it holds only the Output
            // power definition.
            Assert.Equal("Output power", Assert.Single(groups.SelectMany(g => g), g => g.Key == "Power").Value.Single().Name);

            // Definition ids differ between the two datasets, so the pair maps the source's Output
            // power id to the one in the imported copy.
            var sourcePower = portable.MeasurementDefinitions.First(d => d.Name == "Output power");
            var destinationPower = groups.SelectMany(g => g).SelectMany(g => g.Value).First(d => d.Name == "Output power");
            var lot = portable.PropertyDefinitions.First(d => d.Name == "Lot");
            await extended.MergeDatasetsAsync(new DatasetMergePair
            {
                DatasetToMergeId = sourceId,
                DestinationDatasetId = imported.Id,
                MeasurementTypeMergePairs = new List<MeasurementTypeMergePair> { new MeasurementTypeMergePair { MeasurementTypeToMergeId = sourcePower.Id, DestinationMeasurementTypeId = destinationPower.Id } },
                PropertyTypeMergePairs = new List<PropertyTypeMergePair> { new PropertyTypeMergePair { PropertyTypeToMergeId = lot.Id } }
            });
            var merged = await extended.GetAllMeasurementsAsync(imported.Id);
            Assert.Equal(4, merged.Count); // Frequency has a field of the same name in the destination
            // The last measurement came in with the merge and still carries Lot 42 from the
            // request helper, read back as text.
            Assert.Equal("42", merged.Last().Properties.Single(p => p.PropertyDefinitionName == "Lot").Value);

            var measurement = (await extended.GetAllMeasurementsAsync(sourceId)).First();
            // Exactly the one attachment from Attach; its size 8 is the UTF-8 byte count of
            // "attached".
            var attachment = Assert.Single(await extended.GetAttachmentsAsync(measurement.Id));
            Assert.Equal(8, attachment.Size);
            Assert.Contains(await extended.GetAllAttachments(), a => a.Id == attachment.Id);
            // Detaching empties the measurement's list; the record is then deleted by id and
            // leaves the global list.
            await extended.DetachAllAttachmentsFromAMeasurement(measurement.Id);
            Assert.Empty(await extended.GetAttachmentsAsync(measurement.Id));
            await extended.DeleteAttachmentAsync(attachment.Id.Value);
            Assert.DoesNotContain(await extended.GetAllAttachments(), a => a.Id == attachment.Id);

            var favorite = await extended.AddAnUrl(new UrlFavorites { Url = "http://127.0.0.1/view", Configuration = "{}" });
            Assert.Equal("http://127.0.0.1/view", (await extended.GetFavoriteUrl(favorite.Id.Value)).Url);
        }
    }
}
