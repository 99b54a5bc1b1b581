using Grpc.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Keysight.CdmProtobuf;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// An IPC server. Use an instance of this class to provide IPC services over gRPC.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Constant to specify Server port as dynamic port number.
        /// </summary>
        public const int DYNAMIC_PORT = 0;

        /// <summary>
        /// A SimpleFunction is a delegate that can be associated with an IPC service.
        /// </summary>
        /// <param name="args">Arguments passed to the function.</param>
        /// <returns>Return value of the function.</returns>
        public delegate PropertyNode SimpleFunction(PropertyNode args);


        /// <summary>
        /// A ServerSideStreamingFunction is a delegate that can be associated with an IPC service that streams a sequence 
        /// of response messages back to the client. To do this, we use an instance of the ServerStreamWriter. 
        /// Call WriteAsync on the writer to send a response message back to the client.
        /// </summary>
        /// <param name="args">Arguments passed to the function.</param>
        /// <param name="writer">A writer to write the messages to the client.<see cref="ServerStreamWriter"/></param>
        public delegate Task ServerSideStreamingFunction(PropertyNode args, ServerStreamWriter writer);


        // ZendaLixServiceImplementation implements call-handling logic for individual gRPC services.
        private class ZendaLixServiceImplementation : ZendaLixService.ZendaLixServiceBase
        {
            /// <summary>
            /// Handlers are looked up on the owning server at call time, from the dictionaries
            /// filled by the Add methods.
            /// </summary>
            Server Server;

            object ThisLock = new object();

            public ZendaLixServiceImplementation(Server server)
            {
                Server = server;
            }

            public override Task<PropertyNode> simpleCall(PropertyNode request, ServerCallContext context)
            {
                String serviceName = KProtocol.getServiceName(request);
                PropertyNode serviceArgs = KProtocol.getPayload(request);

                // The NotFound status reaches the client as an RpcException, and the client wraps
                // it in ZendaLixServiceCallException.
                if (!this.Server.ServiceFunctions.ContainsKey(serviceName))
                {
                    throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, "Service '" + serviceName + "' is not registered on this server."));
                }

                // The handler runs synchronously on the gRPC call thread, and its result goes back
                // in an already-completed task. An exception from the handler fails this call.
                return Task.FromResult(Server.ServiceFunctions[serviceName].Invoke(serviceArgs));
            }

            /// <summary>
            /// A simple service and a streaming service may share a name, because they live in
            /// separate dictionaries.
            /// </summary>
            public override Task serverSideStreamingCall(PropertyNode request, IServerStreamWriter<PropertyNode> responseStream, ServerCallContext context)
            {
                string serviceName = KProtocol.getServiceName(request);
                PropertyNode args = KProtocol.getPayload(request);

                if (!this.Server.ServerSideStreamingFunctions.ContainsKey(serviceName))
                {
                    throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, "Server-side streaming service '" + serviceName + "' is not registered on this server."));
                }
                
                // Handlers get the wrapper, so write failures reach them as
                // ZendaLixServerSideWriteException instead of gRPC or IO exceptions.
                ServerStreamWriter zendaLixServerWriter = new ServerStreamWriter(responseStream);
                // The handler runs on the thread pool. The stream stays open until the returned
                // task completes, so a handler must finish its writes before its task ends.
                return Task.Run(() => Server.ServerSideStreamingFunctions[serviceName].Invoke(args, zendaLixServerWriter));
            }
        }




        // Mapping from service and port to the names of services.
        private ConcurrentDictionary<string, SimpleFunction> ServiceFunctions { get; set; } = new ConcurrentDictionary<string, SimpleFunction>();
        private ConcurrentDictionary<string, ServerSideStreamingFunction> ServerSideStreamingFunctions { get; set; } = new ConcurrentDictionary<string, ServerSideStreamingFunction>();
        /// <summary>
        /// This lock serializes Start, Stop and every change to the service set. HasService reads
        /// without it.
        /// </summary>
        object ThisLock = new object();

        private ZendaLixServiceImplementation ZendaLixServiceImpl;

        /// <summary>
        /// Creates a new IPC service.
        /// </summary>
        /// <param name="port">The port on which the server will listen.</param>
        /// <param name="serviceRegistry">The IPC service registry to use for allocating channels when provisioning services.</param>
        /// <param name="serverOptions">The options of the server when configuring the server.</param>
        public Server(int port, IServiceRegistry serviceRegistry = null, ServerOptions serverOptions = null)
        {
            // Port 0 selects dynamic mode, in which gRPC picks a free port at Start. A negative
            // port is rejected.
            if (port < 0)
            {
                throw new ArgumentOutOfRangeException("port", "Port number must be positive.");
            }
            else if (port == DYNAMIC_PORT)
            {
                DynamicPortMode = true;
            }
            Port = port;
            // A null registry is replaced with NullRegistry, so later Register and Remove calls
            // need no null checks.
            ServiceRegistry = serviceRegistry ?? new NullRegistry();
            ServerOptions = serverOptions ?? new ServerOptions();
            // The implementation keeps a reference back to this server, and reads its dictionaries
            // on each call.
            ZendaLixServiceImpl = new ZendaLixServiceImplementation(this);
        }

        /// <summary>
        /// Disposes all resources associated to the IPC service.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here. This call only matters for subclasses that add one.
            GC.SuppressFinalize(this);
        }

        // For the Dispose(bool) pattern, see https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx.
        protected virtual void Dispose(bool disposing)
        {
            // The server is stopped first, then every registration still held is removed, whether
            // or not the server ever started.
            if (disposing)
            {
                // Stop the server if it is running.
                if (Running)
                {
                    Stop();
                }
                // Remove regitered services.
                foreach (var serviceName in ServiceFunctions.Keys)
                {
                    ServiceRegistry.Remove(serviceName, ZendaLixServiceType.Simple);
                }
                foreach (var serviceName in ServerSideStreamingFunctions.Keys)
                {
                    ServiceRegistry.Remove(serviceName, ZendaLixServiceType.ServerSideStreaming);
                }
            }
        }

        /// <summary>
        /// Adds a simple method to the service.
        /// </summary>
        /// <param name="serviceName">A name uniquely identifying the service. Other processes may use this name when 
        /// requesting the service.</param>
        /// <param name="serviceFunction">A delegate function to associate with the service name.</param>
        public void AddSimpleService(string serviceName, SimpleFunction serviceFunction)
        {
            // Holding the lock and refusing while Running keeps the service set fixed while gRPC
            // is serving it.
            lock (ThisLock)
            {
                // Check to see if this server already started. If so throw an exception. 
                if (Running)
                {
                    throw new ZendaLixInvalidOperationException("Cannot add services while server is running.");
                }

                // try to add this service. If it already exists, throw an exception.
                if (!ServiceFunctions.TryAdd(serviceName, serviceFunction))
                {
                    // The name is unique only among simple services. On a duplicate, nothing is
                    // registered and the existing handler is kept.
                    throw new ZendaLixException("A service with that name already exists.");
                }

                // In dynamic mode Port is still 0 at this point. Start registers the service again
                // once the real port is known.
                ServiceRegistry.Register(serviceName, ZendaLixServiceType.Simple, Port);
            } // synchronized this
        }

        /// <summary>
        /// Adds a server side streaming method to the service.
        /// </summary>
        /// <param name="serviceName">A name uniquely identifying the service. Other processes may use this name when 
        /// requesting the service.</param>
        /// <param name="serviceFunction">A delegate function to associate with the service name.</param>
        public void AddServerSideStreamingService(string serviceName, ServerSideStreamingFunction serviceFunction)
        {
            lock (ThisLock)
            {
                // Check to see if this server already started. If so throw an exception. 
                if (Running)
                {
                    throw new ZendaLixInvalidOperationException("Cannot add services while server is running.");
                }

                // try to add this service. If it already exists, throw an exception.
                if (!ServerSideStreamingFunctions.TryAdd(serviceName, serviceFunction))
                {
                    throw new ZendaLixException("A service with that name already exists.");
                }

                // In dynamic mode Port is still 0 at this point. Start registers the service again
                // once the real port is known.
                ServiceRegistry.Register(serviceName, ZendaLixServiceType.ServerSideStreaming, Port);
            } // synchronized this
        }

        /// <summary>
        /// Removes a method from the service.
        /// </summary>
        /// <param name="serviceName">A name uniquely identifying the service. Other processes may use this name when 
        /// requesting the service.</param>
        public void RemoveService(string serviceName, ZendaLixServiceType type)
        {
            lock(ThisLock)
            {
                // While running we shouldn't add/remove services from the server.
                if (Running)
                {
                    throw new ZendaLixInvalidOperationException("Cannot remove services while server is running.");
                }

                bool removed;

                // remove the service
                switch (type)
                {
                    case ZendaLixServiceType.Simple:
                        {
                            // The discarded out value is the removed handler.
                            removed = ServiceFunctions.TryRemove(serviceName, out _);
                            break;
                        }
                    case ZendaLixServiceType.ServerSideStreaming:
                        {
                            removed = ServerSideStreamingFunctions.TryRemove(serviceName, out _);
                            break;
                        }
                    default:
                        throw new ZendaLixException("Attempted to remove a service with unknown service type.");
                }

                // The registry is touched only after the local removal succeeds, so a failed
                // removal leaves the registry unchanged.
                if (!removed)
                {
                    throw new ZendaLixException("Attempted to remove a service that is not registered.");
                }

                ServiceRegistry.Remove(serviceName, type);
            } // synchronized this
        }

        /// <summary>
        /// Check whether a service exists in the server.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        /// <param name="type">Service type: service or server-side streaming.</param>
        /// <returns></returns>
        public bool HasService(string serviceName, ZendaLixServiceType type)
        {
            // This reads the concurrent dictionaries without the lock, so the answer can change
            // straight after it is returned.
            switch (type)
            {
                case ZendaLixServiceType.Simple:
                    return ServiceFunctions.ContainsKey(serviceName);
                    
                case ZendaLixServiceType.ServerSideStreaming:
                    return ServerSideStreamingFunctions.ContainsKey(serviceName);

                default:
                    throw new ZendaLixException("Trying to find service name with unknown service type.");
            }
        }

        /// <summary>
        /// Validate the specified port and address are not currently in use, as indicated
        /// by reporting a duplicate port error (AddressAlreadyInUse) when trying to bind to that socket.
        /// </summary>
        /// <param name="port">Port to validate</param>
        /// <param name="listeningAddress">Address of the ethernet interface to use. Port validation is done against
        /// all ethernet interfaces.</param>
        private void ValidatePortIsNotInUse(int port, IPAddress listeningAddress)
        {
            // This probes the port by binding a throwaway socket and releasing it at once. Another
            // process can still take the port before gRPC binds it.
            System.Net.Sockets.Socket testPortSocket = null;
            try
            {
                testPortSocket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // Exclusive use makes the bind fail if any other socket already holds this address
                // and port, including one bound to a wildcard address.
                testPortSocket.ExclusiveAddressUse = true;
                // A zero linger makes Close release the port at once, so the probe does not itself
                // keep the port busy.
                testPortSocket.LingerState = new System.Net.Sockets.LingerOption(true, 0);
            }
            catch (Exception e)
            {
                String message = String.Format("While checking that {0}:{1} is available to be bound, this error occurred: {2}", listeningAddress, port, e.ToString());
                throw new ZendaLixException(message, e);
            }

            try
            {
                testPortSocket.Bind(new IPEndPoint(listeningAddress, port));
            }
            catch (System.Net.Sockets.SocketException se)
            {
                // Only an address-in-use error gets the short message. Any other socket error is
                // reported with its full details.
                if (se.ErrorCode == (int)System.Net.Sockets.SocketError.AddressAlreadyInUse)
                {
                    throw new ZendaLixException(String.Format("Cannot bind to {0}:{1} as it is already in use.", listeningAddress, port));
                }
                else
                {
                    String message = String.Format("While checking that {0}:{1} is available to be bound, this error occurred: {2}", listeningAddress, port, se.ToString());
                    throw new ZendaLixException(message, se);
                }
            }
            finally
            {
                // This runs on both success and failure, so the probe never keeps the port.
                testPortSocket.Close(0);
                testPortSocket.Dispose();
                testPortSocket = null;
            }
        }

        /// <summary>
        /// Starts the server.
        /// </summary>
        public void Start()
        {
            // Start runs in this order. It refuses if already running or if there are no services.
            // In dynamic mode it resets Port to 0, because a previous Start left the last bound
            // port there, and the restart must ask for a fresh one. In fixed mode it probes the
            // port. It then builds and starts gRPC, records the bound port, and in dynamic mode
            // registers the services again.
            lock(ThisLock)
            {
                // Throw an exception if the server is already running.
                if (Running)
                {
                    throw new ZendaLixException("Server already started.");
                }

                // Throw an exception if there are no registered services.
                if (ServiceFunctions.IsEmpty && ServerSideStreamingFunctions.IsEmpty)
                {
                    throw new ZendaLixInvalidOperationException("Server has no registered services.");
                }

                // Begin here with gRPC setup.
                if (DynamicPortMode)
                {
                    // In dynamic port mode we will let Bind identify and use a port 
                    Port = DYNAMIC_PORT;
                }
                else
                {
                    // In fixed port mode, make sure the port is available for use before we try to start the server.
                    ValidatePortIsNotInUse(Port, ServerOptions.ListeningAddress);
                }

                // Reuse of the port is turned off below, so two processes cannot both bind the
                // same port.
                List<ChannelOption> grpcChannelOptions = new List<ChannelOption>();

                // gRPC will try to reuse sockets if the port is already available.  We don't want it to do this, since
                // we're competing with other processes to win the race to take that port.
                grpcChannelOptions.Add(new ChannelOption("grpc.so_reuseport", 0));

                // This limit caps only the requests the server receives. When it is unset, the
                // gRPC default applies.
                if (ServerOptions.MaxReceiveMessageSize != null)
                {
                    grpcChannelOptions.Add(new ChannelOption("grpc.max_receive_message_length", 
                                                      ServerOptions.MaxReceiveMessageSize.Value));
                }

                // A new gRPC server is created on every Start. A stopped one is never restarted.
                GrpcServer = new Grpc.Core.Server(grpcChannelOptions);
                // Exactly one port is added, so the loop below ends with Port set to that port's
                // bound value. For example, 0 becomes whatever port the system assigned.
                GrpcServer.Ports.Add(new ServerPort(ServerOptions.ListeningAddress.ToString(), Port,
                    ServerCredentials.Insecure));
                GrpcServer.Services.Add(ZendaLixService.BindService(ZendaLixServiceImpl));
                GrpcServer.Start();

                // The GrcpServer itself doesn't know what port it's listening on if Port was 0, so ask it for that
                // and store the value.
                foreach (ServerPort port in GrpcServer.Ports)
                {
                    Port = port.BoundPort;
                }

                // Running becomes true only after gRPC has started. If any earlier step throws,
                // the server stays not running and services can still be changed.
                Running = true;

                // In dynamic port mode the services were registered before the port was known, so register them
                // again with the port the server is listening on.
                if (DynamicPortMode)
                {
                    // Registering again overwrites the port-0 entries made by the Add methods.
                    foreach (var serviceName in ServiceFunctions.Keys)
                    {
                        ServiceRegistry.Register(serviceName, ZendaLixServiceType.Simple, Port);
                    }
                    foreach (var serviceName in ServerSideStreamingFunctions.Keys)
                    {
                        ServiceRegistry.Register(serviceName, ZendaLixServiceType.ServerSideStreaming, Port);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the IPC server.
        /// </summary>
        public void Stop()
        {
            lock (ThisLock)
            {
                if (!Running)
                {
                    throw new ZendaLixException("Server already stopped.");
                }

                // Shutdown is awaited synchronously, so Stop returns only after gRPC has finished
                // shutting down.
                GrpcServer?.ShutdownAsync().Wait();
                // Services can be added or removed again once the flag is cleared, and a later
                // Start builds a fresh gRPC server.
                Running = false;
            }
        }

        /// <summary>
        /// The IPC port this server is listening on. If created in DYNAMIC_PORT mode, this will not be known until the 
        /// server is started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Controls whether the server is running.
        /// </summary>
        public bool Running { get; private set; } = false;

        // Used to register service instances that we create.
        private IServiceRegistry ServiceRegistry { get; set; }

        // Options for configuring the server.
        private ServerOptions ServerOptions { get; set; }

        // Flag to indicate whether we should use a dynamically determined port number.
        private bool DynamicPortMode { get; set; }

        // The underlying gRPC server. Created in Start(), but not done in the constructor because we don't know what
        // port the gRPC server will listen on a priori.
        private Grpc.Core.Server GrpcServer { get; set; }
    }
}
