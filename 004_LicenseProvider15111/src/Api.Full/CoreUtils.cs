using System.Net;

namespace Keysight.Ccl.Licensing.Api.Full
{
    /// <summary>
    /// Helpers about the machine the licences are checked on.
    /// </summary>
    public static class CoreUtils
    {
        /// <summary>The host name of this machine.</summary>
        public static string GetHost()
        {
            // The name of the local computer from Dns, not a lookup of another host.
            return Dns.GetHostName();
        }
    }
}
