/*
 * Posts a raw attachment stream to "attachments" under the server's api root. It returns the
 * resulting AttachmentRecord, which carries the new id and total byte count.
 */
using Keysight.Client;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static Keysight.Client.KeysightHttpClient;

namespace Keysight.KS6800A
{
    public class AttachmentsClient : KeysightHttpClient
    {
        public AttachmentsClient(string baseUrl, string proxyUrl = null) : base(Join(baseUrl, "api"), proxyUrl)
        {
        }

        public Task<AttachmentRecord> UploadAttachmentAsync(Stream attachmentData, CancellationToken? cancellationToken = null)
        {
            return StreamPost<AttachmentRecord>("attachments", attachmentData, cancellationToken);
        }

    }
}
