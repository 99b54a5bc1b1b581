/*
 * Shared enums and constants for measurement repository models. The EnumMember attributes give the
 * text used by serializers that honor them.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Keysight.Client;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

using static Keysight.Client.KeysightHttpClient;

namespace Keysight.N8844A
{
    /// <summary>
    /// Numbering starts at 1 and rises with each level of access.
    /// </summary>
    public enum DatasetPermission
    {
        [EnumMember(Value = "None")]
        None = 1,

        [EnumMember(Value = "Read")]
        Read = 2,

        [EnumMember(Value = "Write")]
        Write = 3,

        [EnumMember(Value = "Administer")]
        Administer = 4
    }

    public enum PropertyType
    {
        [EnumMember(Value = "DateTime")] DateTime,
        [EnumMember(Value = "Decimal")] Decimal,
        [EnumMember(Value = "Integer")] Integer,
        [EnumMember(Value = "Text")] Text,
        [EnumMember(Value = "Version")] Version,
        [EnumMember(Value = "Boolean")] Boolean
    }

    /// <summary>
    /// Lowercase type names, one for each of the four configuration kinds.
    /// </summary>
    public static class MeasurementTypes
    {
        public const string Scalar = "scalar";
        public const string Waveform = "waveform";
        public const string Constellation = "constellation";
        public const string Eye = "eye";
    }
}
