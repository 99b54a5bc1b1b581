using System.Net;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// Class for the Server to hold user defined options.
    /// </summary>
    public class ServerOptions
    {
        /// <summary>
        /// The listening address of the server.
        /// </summary>
        public IPAddress ListeningAddress { get; set; } = IPAddress.Any;

        /// <summary>
        /// If set, the maximum size, in bytes, of a message the server can receive.
        /// </summary>
        public int? MaxReceiveMessageSize { get; set; }
    }
}
