/*
 * JSON form of a stored attachment. Opt-in serialization limits it to the two attributed
 * properties, id and totalBytes.
 */
using Newtonsoft.Json;

namespace Keysight.KS6800A
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AttachmentRecord
    {
        [JsonProperty("id", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }

        [JsonProperty("totalBytes", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Include)]
        public int TotalBytes { get; set; }
    }
}
