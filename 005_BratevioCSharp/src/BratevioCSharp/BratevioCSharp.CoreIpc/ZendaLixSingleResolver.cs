/*
 * Resolves every service name and type to the single endpoint given at construction, ignoring both
 * arguments.
 */
using System.Net;

namespace Keysight.ZendaLix
{
    public class SingleResolver : IServiceResolver
    {
        public SingleResolver(IPEndPoint endpoint)
        {
            IPEndPoint = endpoint;
        }

        public IPEndPoint Resolve(string serviceName, ZendaLixServiceType type)
        {
            return this.IPEndPoint;
        }

        public IPEndPoint IPEndPoint { get; private set; }
    }
}
