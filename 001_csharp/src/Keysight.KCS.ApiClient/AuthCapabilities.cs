using Newtonsoft.Json;

namespace Keysight.Kcs
{
    /// <summary>
    /// Pertinent information about the capabilities of the server resource targeted in
    /// specific client configurations.
    /// </summary>
    public class AuthCapabilities
    {
        /// <summary>
        /// True if the server requires authentication to access guarded API resources,
        /// like <see cref="KdcClient.DownloadDataset(int, KdcClient.RawDataFormat)"/>.
        /// </summary>
        public bool RequiresAuthentication { get; set; }
        /// <summary>
        /// The URL of the KCS server that is an ancestor of the KDC resource.
        /// </summary>
        public string KcsBaseUrl { get; set; }
    }
}
