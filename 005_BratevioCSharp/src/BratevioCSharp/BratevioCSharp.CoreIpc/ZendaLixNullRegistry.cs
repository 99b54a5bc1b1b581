namespace Keysight.ZendaLix
{
    /// <summary>
    /// An IPC service registry implementation that does nothing.
    /// </summary>
    class NullRegistry : IServiceRegistry
    {
        /// <summary>
        /// The server falls back to this when no registry is given, so it can register and remove
        /// services without null checks.
        /// </summary>
        public void Register(string serviceName, ZendaLixServiceType type, int port) { }

        public void Remove(string serviceName, ZendaLixServiceType type) { }
    }
}
