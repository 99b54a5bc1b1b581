/*
 * Gives access to a measurement server by first probing its api/configuration/version endpoint.
 * When that request succeeds, the server counts as one that needs no authentication. When it
 * fails, GetCapabilities throws. LoginAsync and both factory methods run this probe first, so any
 * of them throws on a server that does not answer it. The factories then build clients on the same
 * BaseUrl and ProxyUrl. LoginAsync only checks capabilities, and throws when they report that
 * authentication is required.
 */
using Keysight.Kcs;
using Keysight.KS6800A;
using Keysight.N8844A;
using System;
using System.Threading.Tasks;
using static Keysight.Client.KeysightHttpClient;

namespace Keysight.Kcs
{
    public class AuthClient : Client.KeysightHttpClient
    {
        private AuthCapabilities _cachedCapabilities;

        public AuthClient(string baseUrl, string proxyUrl = null) : base(baseUrl, proxyUrl)
        {
        }

        public async Task LoginAsync(string clientId, string clientSecret)
        {
            var caps = await GetCapabilities().ConfigureAwait(ContinueOnCapturedContext);
            if (caps.RequiresAuthentication)
            {
                throw new Exception("This version of the AuthClient does not support remote servers that require authentication");
            }
        }

        [Obsolete]
        public async Task<MeasurementRepositoryClient> CreateMeasurementRepositoryClientAsync()
        {
            await GetCapabilities().ConfigureAwait(ContinueOnCapturedContext);
            return new MeasurementRepositoryClient(BaseUrl, ProxyUrl);
        }

        public async Task<DataframeDbClient> CreateDataframeDbClient()
        {
            await GetCapabilities().ConfigureAwait(ContinueOnCapturedContext);
            return new DataframeDbClient(BaseUrl, ProxyUrl);
        }

        /// <summary>
        /// While _cachedCapabilities is null, each call probes the server again and returns a new
        /// object with RequiresAuthentication false and no KcsBaseUrl, or throws. A non-null field
        /// is returned as it is.
        /// </summary>
        public async Task<AuthCapabilities> GetCapabilities()
        {
            if (_cachedCapabilities == null)
            {
                var isCygnetBaseUrl = await IsBaseUrlACygnetUrl().ConfigureAwait(ContinueOnCapturedContext);
                if (isCygnetBaseUrl)
                {
                    return new AuthCapabilities
                    {
                        RequiresAuthentication = false,
                        KcsBaseUrl = null,
                    };
                }
                throw new Exception("The BaseUrl does not appear to be a valid KS6800A base URL");
            }

            return _cachedCapabilities;
        }

        private async Task<bool> IsBaseUrlACygnetUrl()
        {
            // Any exception from EmptyGet, whether from the network or an HTTP error, becomes
            // false rather than propagating.
            try
            {
                await EmptyGet("api/configuration/version").ConfigureAwait(ContinueOnCapturedContext);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
