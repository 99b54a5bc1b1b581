using Keysight.CdmProtobuf;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Grpc.Core;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// This is a ServerStreamWriter supports server side streaming.
    /// </summary>
    public class ServerStreamWriter
    {
        /// <summary>
        /// The writer wraps the gRPC stream of a single call, and is valid only while that call's
        /// handler is running.
        /// </summary>
        private IServerStreamWriter<PropertyNode> grpcServerStreamWriter;
        /// <summary>
        /// This is a constructor of the ServerStreamWriter
        /// </summary>
        /// <param name="serverWriter"> writer to the server response call</param>
        public ServerStreamWriter(IServerStreamWriter<PropertyNode> serverWriter)
        {
            grpcServerStreamWriter = serverWriter;
        }

        /// <summary>
        /// Write a single response of stream call from server   
        /// </summary>
        /// <param name="data"> a single response to be write back from the server to client</param>
        public async Task WriteAsync(PropertyNode data)
        {
            // try to write and handle possible exceptions
            try
            {
                // ConfigureAwait(false) keeps the continuation off any captured context, so
                // handlers can await this freely.
                await grpcServerStreamWriter.WriteAsync(data).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Every write failure becomes ZendaLixServerSideWriteException. Failures that are
                // not InvalidOperationException or IOException get an "Unexpected problem" prefix.
                if ((e is InvalidOperationException) || (e is IOException))
                {
                    throw new ZendaLixServerSideWriteException(e.Message);
                }
                else
                {
                    throw new ZendaLixServerSideWriteException("Unexpected problem: " + e.Message);
                }
            }
        }
    }
}
