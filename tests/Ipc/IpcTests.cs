/*
 * Exercises the IPC Server and Client over the loopback interface. Each test registers simple or
 * server-side-streaming handlers on a Server, starts it, and calls it through a Client whose
 * resolver points at the server's port. Every payload is a PropertyNode carrying one string, built
 * by Text and read back by TextOf. Services may be added or removed only before Start, a server
 * needs at least one service to start, and repeating Start or Stop throws. Further tests cover
 * registry callbacks, client failures when nothing listens or nothing resolves, request wrapping,
 * and the service descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Keysight.CdmProtobuf;
using Keysight.ZendaLix;
using Xunit;

namespace Tests.Ipc
{
    public class IpcTests
    {
        /// <summary>
        /// Marks the variant with the well-known type "string" and stores the text as scalar string
        /// content, the same field TextOf reads, so payloads round-trip through these two helpers.
        /// </summary>
        private static PropertyNode Text(string text)
        {
            return new PropertyNode { ValueType = new KVariant { Wellknowntype = "string", ScalarData = new ScalarDataUnion { StringContent = text } } };
        }

        private static string TextOf(PropertyNode node)
        {
            return node.ValueType.ScalarData.StringContent;
        }

        /// <summary>
        /// The default DYNAMIC_PORT lets the server choose a free port at Start, and Port then
        /// reports it. The registry is passed through for the registry test.
        /// </summary>
        private static Server LoopbackServer(int port = Server.DYNAMIC_PORT, IServiceRegistry registry = null)
        {
            return new Server(port, registry, new ServerOptions { ListeningAddress = IPAddress.Loopback });
        }

        /// <summary>
        /// server.Port is read once, into the endpoint, so with a dynamic port this must run after
        /// Start.
        /// </summary>
        private static Client ClientOf(Server server)
        {
            return new Client(new SingleResolver(new IPEndPoint(IPAddress.Loopback, server.Port)));
        }

        /// <summary>
        /// Calls MoveNext until it returns false and keeps the messages in arrival order. An error
        /// from the stream propagates out of MoveNext.
        /// </summary>
        private static async Task<List<string>> ReadAll(ZendaLixAsyncStreamReader reader)
        {
            var texts = new List<string>();
            while (await reader.MoveNext(CancellationToken.None))
            {
                texts.Add(TextOf(reader.Current));
            }
            return texts;
        }

        [Fact]
        public void SimpleCallAnswersAndUnknownServiceIsNotFound()
        {
            using var server = LoopbackServer();
            server.AddSimpleService("upper", args => Text(TextOf(args).ToUpperInvariant()));
            server.Start();
            using var client = ClientOf(server);

            Assert.Equal("HELLO", TextOf(client.SimpleCall("upper", Text("hello"))));
            // A name with no simple service registered throws on the client, and the message
            // carries the NotFound status.
            var error = Assert.Throws<ZendaLixServiceCallException>(() => client.SimpleCall("lower", Text("HELLO")));
            Assert.Contains("NotFound", error.Message);
        }

        [Fact]
        public async Task StreamingCallStreamsEachMessageAndUnknownServiceFails()
        {
            using var server = LoopbackServer();
            server.AddServerSideStreamingService("words", async (args, writer) =>
            {
                // Each word goes out as its own message, so "one two three" yields three messages.
                foreach (var word in TextOf(args).Split(' '))
                {
                    await writer.WriteAsync(Text(word));
                }
            });
            server.Start();
            using var client = ClientOf(server);

            using (var reader = client.ServerSideStreamingCall("words", Text("one two three")))
            {
                Assert.Equal(new[] { "one", "two", "three" }, await ReadAll(reader));
            }
            // For an unknown streaming service the call still returns a reader; NotFound surfaces
            // only at the first MoveNext.
            using var unknown = client.ServerSideStreamingCall("letters", Text("abc"));
            var error = await Assert.ThrowsAsync<ZendaLixServiceCallException>(() => unknown.MoveNext(CancellationToken.None));
            Assert.Contains("NotFound", error.Message);
        }

        [Fact]
        public void LifeCycleOnDynamicAndFixedPorts()
        {
            using var server = LoopbackServer();
            server.AddSimpleService("echo", args => args);
            // A duplicate name and type throws ZendaLixException, unlike the
            // ZendaLixInvalidOperationException raised below for changes after Start.
            Assert.Throws<ZendaLixException>(() => server.AddSimpleService("echo", args => args));
            server.Start();
            Assert.True(server.Running);
            Assert.NotEqual(Server.DYNAMIC_PORT, server.Port);
            Assert.Throws<ZendaLixException>(() => server.Start());
            Assert.Throws<ZendaLixInvalidOperationException>(() => server.AddSimpleService("other", args => args));
            Assert.Throws<ZendaLixInvalidOperationException>(() => server.RemoveService("echo", ZendaLixServiceType.Simple));
            server.Stop();
            Assert.False(server.Running);
            Assert.Throws<ZendaLixException>(() => server.Stop());

            // Port 0 lets the OS pick a free port, and the open listener keeps it taken so that
            // Start on that fixed port fails. Once the listener stops, the same server object
            // starts and keeps that exact port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using var fixedServer = LoopbackServer(port);
            fixedServer.AddSimpleService("echo", args => args);
            Assert.Throws<ZendaLixException>(() => fixedServer.Start());
            listener.Stop();
            fixedServer.Start();
            Assert.Equal(port, fixedServer.Port);
            using var client = ClientOf(fixedServer);
            Assert.Equal("ping", TextOf(client.SimpleCall("echo", Text("ping"))));
        }

        [Fact]
        public void ServicesAreKeptPerTypeAndAServerNeedsOne()
        {
            using var server = LoopbackServer();
            Assert.Throws<ZendaLixInvalidOperationException>(() => server.Start());
            server.AddSimpleService("name", args => args);
            Assert.True(server.HasService("name", ZendaLixServiceType.Simple));
            Assert.False(server.HasService("name", ZendaLixServiceType.ServerSideStreaming));
            // One name can hold a simple and a streaming service at once. Removing the simple one
            // leaves the streaming one, and removing it again throws because nothing is left under
            // that type.
            server.AddServerSideStreamingService("name", (args, writer) => writer.WriteAsync(args));
            server.RemoveService("name", ZendaLixServiceType.Simple);
            Assert.False(server.HasService("name", ZendaLixServiceType.Simple));
            Assert.Throws<ZendaLixException>(() => server.RemoveService("name", ZendaLixServiceType.Simple));
        }

        private sealed class RecordingRegistry : IServiceRegistry
        {
            public List<string> Calls = new List<string>();

            public void Register(string serviceName, ZendaLixServiceType type, int port)
            {
                Calls.Add($"register {serviceName} {type} {port}");
            }

            public void Remove(string serviceName, ZendaLixServiceType type)
            {
                Calls.Add($"remove {serviceName} {type}");
            }
        }

        [Fact]
        public void RegistryHearsOfEveryServiceAndOfDispose()
        {
            var registry = new RecordingRegistry();
            int port;
            using (var server = LoopbackServer(Server.DYNAMIC_PORT, registry))
            {
                server.AddSimpleService("a", args => args);
                server.AddServerSideStreamingService("b", (args, writer) => writer.WriteAsync(args));
                server.AddSimpleService("c", args => args);
                server.RemoveService("c", ZendaLixServiceType.Simple);
                server.Start();
                port = server.Port;
            }
            // Each Add and Remove before Start reports at once with port 0. Start re-registers the
            // remaining services with the bound port, and Dispose removes them. c was removed
            // earlier, so it is neither re-registered nor removed again.
            Assert.Equal(new[]
            {
                "register a Simple 0", "register b ServerSideStreaming 0", "register c Simple 0", "remove c Simple",
                $"register a Simple {port}", $"register b ServerSideStreaming {port}", "remove a Simple", "remove b ServerSideStreaming"
            }, registry.Calls);
        }

        /// <summary>
        /// Returning null makes both call kinds throw ZendaLixServiceResolutionException.
        /// </summary>
        private sealed class NoResolver : IServiceResolver
        {
            public IPEndPoint Resolve(string serviceName, ZendaLixServiceType type)
            {
                return null;
            }
        }

        [Fact]
        public void ClientErrorsWithoutAServer()
        {
            // Starting and then stopping a listener on port 0 yields a loopback port that nothing
            // listens on. The call fails to connect, and the 300 ms timeout bounds how long that
            // takes.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var unused = (IPEndPoint)listener.LocalEndpoint;
            listener.Stop();
            using var client = new Client(new SingleResolver(unused));
            Assert.Throws<ZendaLixServiceCallException>(() => client.SimpleCall("echo", Text("x"), TimeSpan.FromMilliseconds(300)));

            using var unresolved = new Client(new NoResolver());
            Assert.Throws<ZendaLixServiceResolutionException>(() => unresolved.SimpleCall("echo", Text("x")));
            Assert.Throws<ZendaLixServiceResolutionException>(() => unresolved.ServerSideStreamingCall("echo", Text("x")));
        }

        [Fact]
        public void ProtocolWrapsServiceNameAndPayload()
        {
            // Serialising and re-parsing checks that the service name and payload survive the
            // protobuf wire format.
            var request = KProtocol.createServiceRequest("upper", Text("abc"));
            var parsed = PropertyNode.Parser.ParseFrom(request.ToByteArray());
            Assert.Equal("upper", KProtocol.getServiceName(parsed));
            Assert.Equal("abc", TextOf(KProtocol.getPayload(parsed)));
        }

        [Fact]
        public void ServiceDescriptorLoadsWithTheCdmMessages()
        {
            // Both methods must appear in this order, and each must take the CDM PropertyNode as
            // input.
            var descriptor = ZendaLixService.Descriptor;
            Assert.Equal(new[] { "simpleCall", "serverSideStreamingCall" }, descriptor.Methods.Select(m => m.Name));
            Assert.All(descriptor.Methods, m => Assert.Equal(PropertyNode.Descriptor, m.InputType));
        }
    }
}
