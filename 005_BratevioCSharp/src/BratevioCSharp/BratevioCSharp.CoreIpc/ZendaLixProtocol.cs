using System;
using System.Linq;
using Keysight.CdmProtobuf;

namespace Keysight.ZendaLix
{
    /// <summary>
    /// Static class for helper functions implementing the Keysight IPC protocol.
    /// </summary>
    public static class KProtocol
    {
        /// <summary>
        /// Helper function for creating an IPC service request node from a service name and arguments. Not typically used, but
        /// provided primarily for use by the implementation.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="payload">The service request arguments.</param>
        /// <returns>A PropertyNode suitable for calling through to an IPC server.</returns>
        public static PropertyNode createServiceRequest(string serviceName, PropertyNode payload)
        {
            // The request is a map with two entries. "ServiceName" holds the name as a string
            // scalar, and "Payload" holds the caller's args as given. getServiceName and
            // getPayload read these same keys, so the names must stay in step.
            ScalarDataUnion scalarData = new ScalarDataUnion();
            scalarData.StringContent = serviceName;

            KVariant variant = new KVariant();
            variant.ScalarData = scalarData;
            variant.Wellknowntype = "string";

            PropertyNode serviceNameNode = new PropertyNode();
            serviceNameNode.ValueType = variant;

            PropertyMap argMap = new PropertyMap();
            argMap.MapData["ServiceName"] = serviceNameNode;
            argMap.MapData["Payload"] = payload;

            return new PropertyNode { MapType = argMap };
        }

        /// <summary>
        /// Helper function for obtaining the name of a service from an IPC service request node.
        /// </summary>
        public static string getServiceName(PropertyNode request)
        {
            // This throws if the request has no map or lacks the key, for example when it was not
            // built by createServiceRequest.
            return request.MapType.MapData["ServiceName"].ValueType.ScalarData.StringContent;
        }

        /// <summary>
        /// Helper function for obtaining the payload (args) of a service request from an IPC service request node.
        /// </summary>
        public static PropertyNode getPayload(PropertyNode request)
        {
            return request.MapType.MapData["Payload"];
        }
    }
}
