namespace Keysight.ZendaLix
{
    /// <summary>
    /// Class for the Client to hold user defined options.
    /// </summary>
    public class ClientOptions
    {
        /// <summary>
        /// If set, the maximum size, in bytes, of a message the client can receive.
        /// </summary>
        public int? MaxReceiveMessageSize { get; set; }
    }
}
