/*
 * Builds a Protocol Buffers file descriptor once per process from serialized descriptor bytes
 * stored as Base64 text, and exposes it through a read-only static property. The static
 * constructor runs before the first read of Descriptor, so callers never see the field unset.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Messages

#endregion
#region Services
using grpc = global::Grpc.Core;

#endregion

namespace Keysight.ZendaLix {

  public static class ServiceReflection {

    #region Descriptor
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ServiceReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg1zZXJ2aWNlLnByb3RvEg9LZXlzaWdodC5Lc2ZJcGMaCUNkbS5wcm90bzLO",
            "AQoNS3NmSXBjU2VydmljZRJWCgpzaW1wbGVDYWxsEiIuS2V5c2lnaHQuQ2Rt",
            "UHJvdG9idWYuUHJvcGVydHlOb2RlGiIuS2V5c2lnaHQuQ2RtUHJvdG9idWYu",
            "UHJvcGVydHlOb2RlIgASZQoXc2VydmVyU2lkZVN0cmVhbWluZ0NhbGwSIi5L",
            "ZXlzaWdodC5DZG1Qcm90b2J1Zi5Qcm9wZXJ0eU5vZGUaIi5LZXlzaWdodC5D",
            "ZG1Qcm90b2J1Zi5Qcm9wZXJ0eU5vZGUiADABYgZwcm90bzM="));
      // Lists the CdmReflection descriptor as the only dependency. It passes null for the message
      // and enum type lists, so this descriptor registers no generated CLR types of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Keysight.CdmProtobuf.CdmReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null));
    }
    #endregion

  }
}

#endregion Designer generated code
