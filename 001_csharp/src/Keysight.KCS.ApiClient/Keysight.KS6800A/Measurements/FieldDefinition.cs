/*
 * Field definitions and their type-specific configuration. A FieldDefinition stores its
 * configuration as a raw JObject. The typed configuration classes convert to that JObject through
 * ToJObject, and GetConfiguration converts it back to a chosen class, so the definition itself
 * need not know which kind it holds.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.KS6800A
{
    public interface IFieldConfiguration
    {
        JObject ToJObject();
    }
    
    [JsonObject(MemberSerialization.OptIn)]
    public class FieldDefinition
    {
        [JsonProperty("name", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Unless changed, a new definition is sent as a "double" field.
        /// </summary>
        [JsonProperty("fieldType", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldType { get; set; } = "double";

        [JsonProperty("configuration", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public JObject Configuration { get; set; }

        [JsonProperty("isMeasurement", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsMeasurement { get; set; }

        [JsonProperty("isIndex", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool IsIndex { get; set; }

        /// <summary>
        /// Returns default(T) when no configuration is stored, which is null for the configuration
        /// classes. Otherwise Json.NET maps the JObject's properties onto T.
        /// </summary>
        public T GetConfiguration<T>() where T : IFieldConfiguration
        {
            return Configuration == null ? default(T) : Configuration.ToObject<T>();
        }

        /// <summary>
        /// Replaces any earlier configuration. The argument must not be null, because ToJObject is
        /// called on it.
        /// </summary>
        public void SetConfiguration<T>(T configuration) where T : IFieldConfiguration
        {
            Configuration = configuration.ToJObject();
        }
    }
    /// <summary>
    /// ToJObject serializes the runtime object, so a subclass's own members appear. T is the
    /// subclass that FromJObject produces.
    /// </summary>
    public class BaseFieldConfiguration<T> : IFieldConfiguration
    {
        public JObject ToJObject()
        {
            return JObject.FromObject(this);
        }

        public static T FromJObject(JObject jObject)
        {
            return jObject.ToObject<T>();
        }
    }

    /// <summary>
    /// Opt-in, and null limits are omitted, e.g. only an upper limit of 5 in volts becomes
    /// {"upperLimit":5.0,"units":"V"}.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ScalarConfiguration : BaseFieldConfiguration<ScalarConfiguration>
    {
        [JsonProperty("lowerLimit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double? LowerLimit;

        [JsonProperty("upperLimit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double? UpperLimit;

        [JsonProperty("units", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Units;
    }

    public class WaveformConfiguration : BaseFieldConfiguration<WaveformConfiguration>
    {
        [JsonProperty("xUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string XUnits;

        [JsonProperty("yUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string YUnits;
    }
    
    public class EyeConfiguration : BaseFieldConfiguration<EyeConfiguration>
    {
        [JsonProperty("xUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string XUnits;

        [JsonProperty("yUnits", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string YUnits;
    }
    
    /// <summary>
    /// Centers has no attribute, so it is written under its default name "Centers". ValidDistance,
    /// not being nullable, is always written.
    /// </summary>
    public class ConstellationConfiguration : BaseFieldConfiguration<ConstellationConfiguration>
    {
        public System.Collections.Generic.List<ConstellationCenter> Centers { get; set; }

        [JsonProperty("validDistance", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public double ValidDistance { get; set; }
    }

    public class ConstellationCenter
    {
        public double X { get; set; }

        public double Y { get; set; }
        
        public int Index { get; set; }

        public string Symbol { get; set; }
    }
}
