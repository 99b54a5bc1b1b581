/*
 * Field values for measurement events. FieldValue holds a raw JToken, and IFieldValue
 * implementations produce it: BaseFieldValue subclasses become JSON objects, while
 * DoubleFieldValue becomes a bare number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.KS6800A
{
    public interface IFieldValue
    {
        JToken ToJToken();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FieldValue
    {
        [JsonProperty("fieldName", Required = Required.AllowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldName { get; set; }

        /// <summary>
        /// Required.Always makes deserialization fail when "value" is missing or null.
        /// </summary>
        [JsonProperty("value", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public JToken Value { get; set; }

        public void SetValue<T>(T value) where T : IFieldValue
        {
            Value = value.ToJToken();
        }
    }

    public abstract class BaseFieldValue<T> : IFieldValue
    {
        public JToken ToJToken()
        {
            return JObject.FromObject(this);
        } 

        public static T FromJToken(JToken jToken)
        {
            return jToken.ToObject<T>();
        }
    }

    public class DoubleFieldValue : IFieldValue
    {
        private readonly double _value;

        public DoubleFieldValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// The implicit double-to-JToken conversion yields a plain number, e.g. 3.5 serializes as
        /// 3.5, not as an object.
        /// </summary>
        public JToken ToJToken()
        {
            return _value;
        }

        public static DoubleFieldValue FromJToken(JToken obj)
        {
            return new DoubleFieldValue(obj.Value<double>());
        }
    }

}
