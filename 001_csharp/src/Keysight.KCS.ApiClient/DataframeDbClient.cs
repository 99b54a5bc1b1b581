/*
 * Dataset operations against the server's api root: create or update, list, delete, read metadata,
 * and check whether measurements exist. Each call maps to one HTTP verb on a relative "datasets"
 * path.
 */
using Keysight.Client;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Keysight.Client.KeysightHttpClient;

namespace Keysight.KS6800A
{
    public class DataframeDbClient : KeysightHttpClient
    {
        /// <summary>
        /// "api" is joined onto the base URL so that relative paths such as "datasets" resolve
        /// beneath it. Being internal, instances come from AuthClient.CreateDataframeDbClient.
        /// </summary>
        internal DataframeDbClient(string baseUrl, string proxyUrl = null) : base(Join(baseUrl, "api"), proxyUrl)
        {
        }

        public Task CreateUpdateDatasetAsync(DatasetUploadRequest request, CancellationToken? cancellationToken = null)
        {
            return EmptyPut("datasets", cancellationToken, request);
        }

        public Task<List<Dataset>> GetDatasetsAsync(CancellationToken? cancellationToken = null)
        {
            return BasicGet<List<Dataset>>("datasets", cancellationToken);
        }

        public Task DeleteDatasetAsync(string datasetName, CancellationToken? cancellationToken = null)
        {
            // Escaping keeps the name one path segment, e.g. "a/b c" becomes "a%2Fb%20c".
            string url = "datasets/" + Uri.EscapeDataString(datasetName);
            return EmptyDelete(url, cancellationToken);
        }

        public Task<DatasetMetadata> GetDatasetMetadataAsync(string datasetName, CancellationToken? cancellationToken = null)
        {
            string url = "datasets/" + Uri.EscapeDataString(datasetName) + "/metadata";
            // A dataset that does not exist yields null instead of an exception.
            return FindOrDefault(BasicGet<DatasetMetadata>(url, cancellationToken));
        }

        /// <summary>
        /// Awaits the task and turns an HttpException with status 404 into default(T). Other
        /// statuses are rethrown, and exceptions of other types propagate unchanged.
        /// </summary>
        private async Task<T> FindOrDefault<T>(Task<T> task)
        {
            try
            {
                return await task.ConfigureAwait(ContinueOnCapturedContext);
            }
            catch (HttpException e)
            {
                if (e.Status == 404)
                {
                    return default(T);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Posts the load request to the dataset's measurements/exist endpoint and returns the
        /// boolean the server answers.
        /// </summary>
        public Task<bool> CheckMeasurementsAsync(string datasetName, LoadRequest loadRequest, CancellationToken? cancellationToken = null)
        {
            string url = "datasets/" + Uri.EscapeDataString(datasetName) + "/measurements/exist";
            return BasicPost<bool>(url, cancellationToken, loadRequest);
        }
    }
}
