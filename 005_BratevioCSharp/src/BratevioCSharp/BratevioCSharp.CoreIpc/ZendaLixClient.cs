using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Keysight.CdmProtobuf;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// An IPC client. Use an instance of this class to call and make requests to running IPC services over gRPC.
    /// </summary>
    public class Client : IDisposable
    {
        // Mapping IPEndPoints to gRPC Channels.
        Dictionary<IPEndPoint, Channel> connections = new Dictionary<IPEndPoint, Channel>();

        // For thread safety.
        object ThisLock = new object();

        /// <summary>
        /// Constructs a new IPC client. 
        /// </summary>
        /// <param name="serviceResolver">A service resolver used to associate the name of a service to a potential instance of a service provider.</param>
        public Client(IServiceResolver serviceResolver, ClientOptions clientOptions = null)
        {
            // The resolver is asked again on every call, and its answers are not cached. Only
            // channels are cached, one per endpoint.
            this.ServiceResolver = serviceResolver;
            this.ClientOptions = clientOptions ?? new ClientOptions();
        }

        /// <summary>
        /// Call a simple service and wait for a response.
        /// </summary>
        /// <param name="serviceName">A string that specifies the name of the service.</param>
        /// <param name="args">The arguments to pass along with the service call.</param>
        /// <param name="timeout">A TimeSpan that specifies the maximum amount of time to wait for the response to return. 
        /// If the timeout is reached an exception is thrown, or no timeout if set to zero.
        /// </param>
        public PropertyNode SimpleCall(string serviceName, PropertyNode args, TimeSpan timeout = new TimeSpan())
        {
            // Resolve the service name to an IPv4 address.
            IPEndPoint host = ServiceResolver.Resolve(serviceName, ZendaLixServiceType.Simple);

            // A null endpoint stops the call here, before any channel is opened.
            if (host == null)
            {
                throw new ZendaLixServiceResolutionException("Service resolver returned null when resolving this service: " + serviceName);
            }

            // The server uses the name inside this wrapper to choose the handler.
            PropertyNode request = KProtocol.createServiceRequest(serviceName, args);

            Channel grpcChannel = GetOrCreateChannel(host);

            try
            {
                // A zero or negative timeout leaves both unset, so there is no deadline and the
                // call fails fast if the channel is not ready. With a 5 s timeout the deadline is
                // UtcNow + 5 s, and the call waits for the channel to be ready until then. gRPC
                // expects the deadline in UTC.
                DateTime? deadline = null;
                bool waitForReady = false;
                if (timeout > TimeSpan.Zero)
                {
                    deadline = DateTime.UtcNow.Add(timeout);
                    waitForReady = true;
                }

                // Only the stub is created per call. The channel is shared with every other call
                // to the same endpoint.
                return new ZendaLixService.ZendaLixServiceClient(grpcChannel).simpleCall(request, new CallOptions(new Metadata(),
                                        deadline: deadline,
                                        cancellationToken: new System.Threading.CancellationToken())
                                              .WithWaitForReady(waitForReady));
            }
            catch (RpcException rpce)
            {
                throw new ZendaLixServiceCallException("Exception encountered while calling service '" + serviceName + "': " + rpce.Message, rpce);
            }
        }

        /// <summary>
        /// Call a streaming service and asynchronously iterate over the objects streamed back.
        /// </summary>
        /// <param name="serviceName">A string that specifies the name of the service.</param>
        /// <param name="args">The arguments to pass along with the service call.</param>
        /// <returns>A mechanism for asynchronously iterating over the response messages returned from the service.</returns>
        public ZendaLixAsyncStreamReader ServerSideStreamingCall(string serviceName, PropertyNode args)
        {
            // Resolve the service name to an IPv4 address.
            IPEndPoint host = ServiceResolver.Resolve(serviceName, ZendaLixServiceType.ServerSideStreaming);

            if (host == null)
            {
                throw new ZendaLixServiceResolutionException("Service resolver returned null when resolving this service: " + serviceName);
            }

            PropertyNode request = KProtocol.createServiceRequest(serviceName, args);

            Channel grpcChannel = GetOrCreateChannel(host);

            try
            {
                // Starting a streaming call does not wait for the server. Most failures therefore
                // come later, from the reader's MoveNext, rather than from this line.
                var result = new ZendaLixService.ZendaLixServiceClient(grpcChannel).serverSideStreamingCall(request, new CallOptions());
                // The caller owns the returned reader and must dispose it to release the call.
                return new ZendaLixAsyncStreamReader(result);
            }
            catch (RpcException rpce)
            {
                throw new ZendaLixServiceCallException("Exception encountered while calling stream service '" + serviceName + "': " + rpce.Message, rpce);
            }
        }

        // Storage for service instance name to service provider instance mapping.
        private IServiceResolver ServiceResolver { get; set; }

        private ClientOptions ClientOptions { get; set; }

        /// <summary>
        /// Channels are created under the lock, so two threads reaching a new endpoint do not each
        /// open one. ClientOptions is read only when a channel is created, so later changes do not
        /// affect channels that already exist.
        /// </summary>
        private Channel GetOrCreateChannel(IPEndPoint host)
        {
            Channel grpcChannel;
            lock (ThisLock)
            {
                if (connections.ContainsKey(host))
                {
                    grpcChannel = connections[host];
                }
                else
                {
                    if (ClientOptions.MaxReceiveMessageSize != null)
                    {
                        // This limit applies only to replies this channel receives. When it is
                        // unset, the gRPC default applies.
                        grpcChannel = new Channel(host.ToString(), ChannelCredentials.Insecure,
                                              new List<ChannelOption>() {
                            new ChannelOption ("grpc.max_receive_message_length",
                                ClientOptions.MaxReceiveMessageSize.Value)
                                              }
                                             );
                    }
                    else
                    {
                        grpcChannel = new Channel(host.ToString(), ChannelCredentials.Insecure);
                    }
                    connections.Add(host, grpcChannel);
                }
            }
            return grpcChannel;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Close all connections.
                    foreach (var item in this.connections)
                    {
                        // Each shutdown is awaited in turn, so Dispose blocks until every channel
                        // is closed.
                        item.Value.ShutdownAsync().Wait();
                    }
                }
                disposedValue = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
