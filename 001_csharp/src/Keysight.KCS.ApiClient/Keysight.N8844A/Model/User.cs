using System.Collections.Generic;
using Newtonsoft.Json;

namespace Keysight.N8844A
{
    /// <summary>
    /// OptIn, so only Id and Groups are mapped. Groups has no initializer and stays null when the
    /// response omits it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }
        /// <summary>
        /// Gets or Sets Groups
        /// </summary>
        [JsonProperty("groups", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Groups { get; set; }
    }
}
