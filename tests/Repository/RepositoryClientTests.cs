/*
 * Tests the repository clients against the in-process server shared by this class. These are the
 * legacy measurement repository client made by the auth client, the dataframe client for the same
 * server, and the attachments client. The static helpers build a standard upload request and
 * attach a file to it, and other test classes reuse them. The server's data persists across the
 * class's tests, so every dataset name is made unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CygnetPerformanceTests;
using Keysight.Client;
using Keysight.Kcs;
using Keysight.KS6800A;
using Keysight.N8844A;
using Newtonsoft.Json.Linq;
using Xunit;
using LegacyUploadRequest = Keysight.N8844A.DatasetUploadRequest;

namespace Tests.Repository
{
    public class RepositoryClientTests : IClassFixture<RepositoryServer>
    {
        private readonly RepositoryServer _server;

        public RepositoryClientTests(RepositoryServer server)
        {
            _server = server;
        }

        /// <summary>
        /// A GUID in N format is 32 hex digits with no dashes, so names from separate tests never
        /// clash on the shared server.
        /// </summary>
        internal static string NewName()
        {
            return "Bench " + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Records a text Station property, an integer Lot property of 42, an Output power
        /// measurement in group Power with dBm units, and a Frequency measurement with no group.
        /// </summary>
        internal static LegacyUploadRequest Request(string name, string station = "DUT-7")
        {
            var builder = new UploadRequestBuilder(name);
            builder.RecordTextProperty("Station", station);
            builder.RecordIntegerProperty("Lot", 42);
            builder.RecordScalarMeasurement("Power", "Output power", -10, 10, "dBm", 3.5);
            builder.RecordScalarMeasurement("Frequency", 0, 1e9, "Hz", 2.4e8);
            return builder.Build();
        }

        internal static void Attach(LegacyUploadRequest request, string text)
        {
            // The first measurement event refers to the attachment by the same id 7, which links
            // the two; the supplier makes a new stream each time it is called.
            request.Attachments.Add(new Attachment(7, "log.txt", () => new MemoryStream(Encoding.UTF8.GetBytes(text))));
            request.MeasurementEvents[0].AttachmentReferences.Add(7);
        }

        private Task<MeasurementRepositoryClient> Client()
        {
            // Each call makes a new auth client and repository client, so tests share no client
            // state.
            return new AuthClient(_server.BaseUrl).CreateMeasurementRepositoryClientAsync();
        }

        [Fact]
        public async Task AuthClientAcceptsTheRepositoryAndRefusesAnotherUrl()
        {
            var auth = new AuthClient(_server.BaseUrl);
            // The server needs no authentication, yet a login with any credentials must still
            // succeed.
            Assert.False((await auth.GetCapabilities()).RequiresAuthentication);
            await auth.LoginAsync("id", "secret");
            Assert.NotNull(await auth.CreateDataframeDbClient());

            var wrong = new AuthClient(_server.BaseUrl + "/nothing-here");
            // A URL with no repository behind it must fail with a message that names KS6800A.
            var error = await Assert.ThrowsAsync<Exception>(() => wrong.GetCapabilities());
            Assert.Contains("KS6800A", error.Message);
        }

        [Fact]
        public async Task VersionAndCapabilities()
        {
            var client = await Client();
            var capabilities = await client.GetMeasurementRepositoryCapabilities();
            // The version in the capabilities must match the one reported on its own; Waveform is
            // supported and table is not.
            Assert.Equal(await client.GetVersionAsync(), capabilities.Version);
            Assert.True(capabilities.CanHandleMeasurementType("Waveform"));
            Assert.False(capabilities.CanHandleMeasurementType("table"));

            // A caller that blocks on the task from a context that never runs posted continuations must not hang.
            var previous = SynchronizationContext.Current;
            // Posted callbacks are dropped, so any await in the clients that resumed on the
            // captured context would never finish, and the ten-second waits would return false.
            SynchronizationContext.SetSynchronizationContext(new UnpumpedContext());
            try
            {
                var created = new AuthClient(_server.BaseUrl).CreateMeasurementRepositoryClientAsync();
                Assert.True(created.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(created.Result.GetMeasurementRepositoryCapabilities().Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Restored in finally so a failed assertion doesn't leave the unpumped context on
                // the test thread.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Post does nothing, so no continuation posted to this context ever runs.
        /// </summary>
        private sealed class UnpumpedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public async Task UploadReadsBackDatasetAndDefinitions()
        {
            var client = await Client();
            var name = NewName();
            var request = Request(name);
            // Text with a colon and spaces, to check how both clients store it.
            request.MeasurementDefinitions[0].ReferenceInformation = "IEEE 802.3: clause 52";

            var response = await client.CreateUpdateDatasetAsync(request);

            Assert.Equal(name, response.Dataset.Name);
            var power = Assert.Single(response.MeasurementDefinitions, d => d.Name == "Output power");
            // The definition keeps its group, the scalar type, the reference text and the dBm
            // units from its configuration.
            Assert.Equal(("Power", "scalar", "IEEE 802.3: clause 52", "dBm"), (power.Group, power.MeasurementType, power.ReferenceInformation, power.GetConfiguration<Keysight.N8844A.ScalarConfiguration>().Units));
            Assert.Null(Assert.Single(response.MeasurementDefinitions, d => d.Name == "Frequency").Group);
            // Property definitions come back in the order recorded, with Station as text and Lot
            // as integer.
            Assert.Equal(new[] { ("Station", PropertyType.Text), ("Lot", PropertyType.Integer) }, response.PropertyDefinitions.Select(p => (p.Name, p.PropertyType)));

            var id = response.Dataset.Id;
            Assert.Contains(await client.GetDatasetsAsync(), d => d.Id == id && d.Name == name);
            Assert.Equal(name, (await client.GetDatasetByIdAsync(id)).Name);
            Assert.Equal(id, (await client.GetDatasetByNameAsync(name)).Id);
            Assert.Equal(power.Id, (await client.GetMeasurementDefinitionByIdAsync(id, power.Id)).Id);
            // Name lookups ignore case: OUTPUT POWER, lot, vpp and CH2 all match.
            Assert.Equal(power.Id, (await client.GetMeasurementDefinitionByNameAsync(id, "OUTPUT POWER")).Id);
            Assert.Equal(PropertyType.Integer, (await client.GetPropertyDefinitionByNameAsync(id, "lot")).PropertyType);

            var metadata = await (await new AuthClient(_server.BaseUrl).CreateDataframeDbClient()).GetDatasetMetadataAsync(name);
            // The dataframe view names the field group:name with the name percent-escaped, and it
            // keeps the reference text escaped by Uri.EscapeDataString, so the colon there becomes
            // %3A.
            Assert.Contains(metadata.FieldDefinitions, f => f.Name == "Power:Output%20power" && f.Configuration["referenceInformation"].Value<string>() == Uri.EscapeDataString("IEEE 802.3: clause 52"));

            var grouped = new UploadRequestBuilder(NewName());
            // Both groups get a Vpp measurement and a Probe property of the same name, told apart
            // only by group.
            foreach (var group in new[] { "Ch1", "Ch2" })
            {
                grouped.RecordScalarMeasurement(group, "Vpp", null, null, "V", 1.5);
                grouped.RecordTextProperty(group, "Probe", "P" + group);
            }
            // Probe is already text in Ch2, so recording it there again as an integer throws.
            Assert.Throws<ArgumentException>(() => grouped.RecordIntegerProperty("Ch2", "Probe", 1));
            var groupedId = (await client.CreateUpdateDatasetAsync(grouped.Build())).Dataset.Id;
            // The third argument picks the group when a name occurs in several.
            Assert.Equal("Ch2", (await client.GetMeasurementDefinitionByNameAsync(groupedId, "vpp", "CH2")).Group);
            Assert.Equal("Ch2", (await client.GetPropertyDefinitionByNameAsync(groupedId, "Probe", "Ch2")).Group);
        }

        [Fact]
        public async Task EveryPropertyTypeRoundTripsThroughTheFieldTypes()
        {
            var client = await Client();
            var request = new LegacyUploadRequest { DatasetName = NewName() };
            foreach (PropertyType type in Enum.GetValues(typeof(PropertyType)))
            {
                // One property for each enum value, all in a group whose name holds a colon, so
                // each type and the group must survive the field types.
                request.PropertyDefinitions.Add(new PropertyDefinition { Group = "Setup:A", Name = type + " value", PropertyType = type });
            }
            var response = await client.CreateUpdateDatasetAsync(request);
            // Every type comes back in the order sent.
            Assert.Equal(Enum.GetValues(typeof(PropertyType)).Cast<PropertyType>(), response.PropertyDefinitions.Select(p => p.PropertyType));
            Assert.All(response.PropertyDefinitions, p => Assert.Equal("Setup:A", p.Group));
        }

        [Fact]
        public async Task ExistenceByKeyNeedsTheKeyAndTheMeasurement()
        {
            var client = await Client();
            var name = NewName();
            var request = Request(name);
            // A second event for DUT-9 that has only a Frequency measurement and no Output power.
            request.MeasurementEvents.Add(new Keysight.N8844A.MeasurementEvent
            {
                Properties = new List<Property> { new Property { PropertyDefinitionName = "Station", Value = "DUT-9" } },
                Measurements = new List<Measurement> { new Measurement { MeasurementDefinitionName = "Frequency", Value = new JObject { ["value"] = 1.0 } } }
            });
            var id = (await client.CreateUpdateDatasetAsync(request)).Dataset.Id;
            var station = await client.GetPropertyDefinitionByNameAsync(id, "Station");
            var power = await client.GetMeasurementDefinitionByNameAsync(id, "Output power");

            var found = await client.QueryForMeasurementExistenceByKeyAsync(id, power.Id, station.Id, new[] { "DUT-7", "DUT-8", "DUT-9" });

            // DUT-7 has an event with Output power, DUT-9 has an event without it, and DUT-8 has
            // no event, so only the first is true.
            Assert.Equal(new[] { true, false, false }, found);
        }

        [Fact]
        public async Task CurrentUserIsTheServersUser()
        {
            var user = await (await Client()).GetCurrentUserAsync();
            // The server reports the user it runs as; in-process, that is the test's own
            // Environment.UserName.
            Assert.Equal(Environment.UserName, user.Id);
            Assert.NotNull(user.Groups);
        }

        [Fact]
        public async Task ErrorPaths()
        {
            var client = await Client();
            // An unknown name yields null, while an unknown id throws with the id in its message.
            Assert.Null(await client.GetDatasetByNameAsync(NewName()));
            var unknown = await Assert.ThrowsAsync<Exception>(() => client.GetDatasetByIdAsync(99999));
            Assert.Contains("99999", unknown.Message);

            var request = Request(NewName());
            // A waveform value under the scalar Output power definition is rejected with this
            // message prefix.
            request.MeasurementEvents[0].Measurements[0].Value = new WaveformMeasurement { XValues = new List<double> { 0 }, YValues = new List<double> { 1 } }.ToJObject();
            var rejected = await Assert.ThrowsAsync<Exception>(() => client.CreateUpdateDatasetAsync(request));
            Assert.StartsWith("Unrecognized measurement value", rejected.Message);

            var dataframe = await new AuthClient(_server.BaseUrl).CreateDataframeDbClient();
            var undefined = new Keysight.KS6800A.DatasetUploadRequest { DatasetName = NewName() };
            // Gain has a value but no field definition, so the server answers 400.
            undefined.MeasurementEvents.Add(new Keysight.KS6800A.MeasurementEvent { FieldValues = { new FieldValue { FieldName = "Gain", Value = 1.0 } } });
            var error = await Assert.ThrowsAsync<HttpException>(() => dataframe.CreateUpdateDatasetAsync(undefined));
            Assert.Equal(400, error.Status);
            // The rejected upload created nothing, so deleting that name also fails.
            await Assert.ThrowsAsync<HttpException>(() => dataframe.DeleteDatasetAsync(undefined.DatasetName));
        }

        [Fact]
        public async Task DataframeDbClientCreatesListsChecksAndDeletes()
        {
            var client = await new AuthClient(_server.BaseUrl).CreateDataframeDbClient();
            var name = NewName();
            var request = new Keysight.KS6800A.DatasetUploadRequest { DatasetName = name };
            var gain = new Keysight.KS6800A.FieldDefinition { Name = "Gain", IsMeasurement = true };
            gain.SetConfiguration(new Keysight.KS6800A.ScalarConfiguration { Units = "dB" });
            request.FieldDefinitions.Add(gain);
            request.FieldDefinitions.Add(new Keysight.KS6800A.FieldDefinition { Name = "Serial", FieldType = "string8" });
            var measurementEvent = new Keysight.KS6800A.MeasurementEvent { FieldValues = { new FieldValue { FieldName = "Serial", Value = "S1" } } };
            var value = new FieldValue { FieldName = "Gain" };
            value.SetValue(new DoubleFieldValue(12.5));
            measurementEvent.FieldValues.Add(value);
            request.MeasurementEvents.Add(measurementEvent);

            await client.CreateUpdateDatasetAsync(request);
            // Sent twice: the second upload adds its event again rather than replacing the first,
            // which gives the count of 2 below.
            await client.CreateUpdateDatasetAsync(request);

            Assert.Equal(2, Assert.Single(await client.GetDatasetsAsync(), d => d.Name == name).MeasurementCount);
            var metadata = await client.GetDatasetMetadataAsync(name);
            Assert.Equal("dB", metadata.FieldDefinitions[0].GetConfiguration<Keysight.KS6800A.ScalarConfiguration>().Units);
            // Matches on Serial S1 and on a Gain value being present; flipping $exists to false
            // must then find nothing.
            var check = new LoadRequest { DatasetName = name, GlobalFilter = new JObject { ["Serial"] = "S1", ["Gain"] = new JObject { ["$exists"] = true } } };
            Assert.True(await client.CheckMeasurementsAsync(name, check));
            check.GlobalFilter["Gain"]["$exists"] = false;
            Assert.False(await client.CheckMeasurementsAsync(name, check));

            await client.DeleteDatasetAsync(name);
            // After deletion the metadata lookup returns null rather than throwing.
            Assert.Null(await client.GetDatasetMetadataAsync(name));
        }

        [Fact]
        public async Task AttachmentsClientUploadsAStream()
        {
            var client = new TrackedAttachmentsClient(_server.BaseUrl);
            var record = await client.UploadAttachmentAsync(new MemoryStream(new byte[300]));
            Assert.Equal(300, record.TotalBytes);
            Assert.True(record.Id > 0);
            await client.UploadAttachmentAsync(new MemoryStream(new byte[1]));
            // Each upload creates its own handler and disposes it afterwards, so two uploads give
            // two of each.
            Assert.Equal((2, 2), (client.Created, client.Disposed));
        }

        private sealed class TrackedAttachmentsClient : AttachmentsClient
        {
            public int Created, Disposed;

            public TrackedAttachmentsClient(string baseUrl) : base(baseUrl)
            {
            }

            /// <summary>
            /// Hook the client calls for each handler it needs; counting here and in Dispose lets
            /// the test match creations against disposals.
            /// </summary>
            protected override HttpClientHandler CreateHttpClientHandler()
            {
                Created++;
                return new TrackedHandler(this);
            }

            private sealed class TrackedHandler : HttpClientHandler
            {
                private readonly TrackedAttachmentsClient _client;

                public TrackedHandler(TrackedAttachmentsClient client)
                {
                    _client = client;
                }

                /// <summary>
                /// Counted once for each handler the client disposes, before the base disposal
                /// runs.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                    _client.Disposed++;
                    base.Dispose(disposing);
                }
            }
        }
    }
}
