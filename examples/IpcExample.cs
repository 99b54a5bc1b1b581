// 005: serve a simple and a streaming service over gRPC and call them through a client.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Keysight.CdmProtobuf;
using Keysight.ZendaLix;

namespace Examples
{
    public static class IpcExample
    {
        private static PropertyNode Text(string text)
        {
            // Wraps text as a string-typed scalar node, the shape both services read and write.
            return new PropertyNode { ValueType = new KVariant { Wellknowntype = "string", ScalarData = new ScalarDataUnion { StringContent = text } } };
        }

        public static async Task Run()
        {
            // The port is chosen at run time; the client later connects to whatever server.Port
            // reports after Start.
            using var server = new Server(Server.DYNAMIC_PORT, null, new ServerOptions { ListeningAddress = IPAddress.Loopback });
            // One request node in, one reply node out: the request's string upper-cased.
            server.AddSimpleService("upper", args => Text(args.ValueType.ScalarData.StringContent.ToUpperInvariant()));
            // Writes one message per space-separated word; repeated spaces would give empty words
            // from Split.
            server.AddServerSideStreamingService("words", async (args, writer) =>
            {
                foreach (var word in args.ValueType.ScalarData.StringContent.Split(' '))
                {
                    await writer.WriteAsync(Text(word));
                }
            });
            server.Start();
            Console.WriteLine($"server listening on 127.0.0.1:{server.Port}");

            // The client resolves to the single loopback endpoint of this server.
            using (var client = new Client(new SingleResolver(new IPEndPoint(IPAddress.Loopback, server.Port))))
            {
                Console.WriteLine("upper: " + client.SimpleCall("upper", Text("hello from zendalix")).ValueType.ScalarData.StringContent);
                using (var words = client.ServerSideStreamingCall("words", Text("one message per word")))
                {
                    // MoveNext yields false once the server has written its last word, ending the
                    // loop.
                    while (await words.MoveNext(CancellationToken.None))
                    {
                        Console.WriteLine("streamed: " + words.Current.ValueType.ScalarData.StringContent);
                    }
                }
                try
                {
                    // No service named lower is registered, so the call is expected to fail with
                    // the exception caught below.
                    client.SimpleCall("lower", Text("HELLO"));
                }
                catch (ZendaLixServiceCallException e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            // The server is stopped only after the client is disposed; the using declaration then
            // disposes it when Run returns.
            server.Stop();
        }
    }
}
