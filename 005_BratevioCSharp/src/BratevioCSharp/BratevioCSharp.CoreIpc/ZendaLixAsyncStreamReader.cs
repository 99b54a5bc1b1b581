using Keysight.CdmProtobuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Grpc.Core;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// This is an asynchronous stream reader supports server side streaming
    /// </summary>
    public class ZendaLixAsyncStreamReader : IAsyncEnumerator<PropertyNode>, IDisposable
    {
        /// <summary>
        /// This reader owns the call and releases it in Dispose.
        /// </summary>
        private AsyncServerStreamingCall<PropertyNode> grpcCall;

        /// <summary>
        /// This is a consturctor of the ZendaLixAsyncStreamReader
        /// </summary>
        /// <param name="grpcCall"> awaiting response call from server</param>
        public ZendaLixAsyncStreamReader(AsyncServerStreamingCall<PropertyNode> grpcCall)
        {
            this.grpcCall = grpcCall;
        }

        /// <inheritdoc cref="IAsyncEnumerator{T}.MoveNext(CancellationToken)"/>
        public async Task<bool> MoveNext(CancellationToken cancellationToken)
        {
            try
            {
                // A false result means the server ended the stream normally. A failed or cancelled
                // call raises RpcException, which is rewrapped so callers catch only ZendaLix
                // types. ConfigureAwait(false) keeps the continuation off the caller's context.
                return await this.grpcCall.ResponseStream.MoveNext(cancellationToken).ConfigureAwait(false);
            }
            catch (RpcException rpce)
            {
                throw new ZendaLixServiceCallException("Exception encountered in MoveNext : " + rpce.Message, rpce);
            }
        }

        /// <inheritdoc cref="IAsyncEnumerator{T}.Current"/>
        public PropertyNode Current
        {
            get
            {
                try
                {
                    // This only holds a message after MoveNext has returned true.
                    return this.grpcCall.ResponseStream.Current;
                }
                catch (InvalidOperationException ioe)
                {
                    throw new ZendaLixInvalidOperationException("Exception encountered while getting Current: " + ioe.Message, ioe);
                }
            }
        }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// No finalizer is declared, so only the disposing path does any work. The flag turns
        /// repeated Dispose calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.grpcCall.Dispose();
                }
                disposedValue = true;
            }
        }

       /// <summary>
       /// Disposes the ZendaLixAsyncStreamReader object.
       /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
