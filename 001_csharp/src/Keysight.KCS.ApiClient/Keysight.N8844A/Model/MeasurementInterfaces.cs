/*
 * Contracts for measurement configurations and values that convert to JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.N8844A
{
    public interface IMeasurementConfiguration
    {
        JObject ToJObject();
    }

    public interface IMeasurementValue
    {
        JObject ToJObject();
    }
}
