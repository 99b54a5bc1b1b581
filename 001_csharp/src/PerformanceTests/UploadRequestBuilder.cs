/*
 * Accumulates properties and scalar measurements for one dataset upload and assembles them into a
 * DatasetUploadRequest. Each Record call adds one value and registers its definition under a
 * (group, name) key, where group may be null, so repeated names share one definition. Typed
 * overloads turn values into culture-independent strings before the private RecordProperty stores
 * them. Build wraps every recorded value in a single MeasurementEvent, and Record calls may come
 * in any order before it.
 */
using Keysight.N8844A;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;

namespace CygnetPerformanceTests
{
    public class UploadRequestBuilder
    {
        private string _datasetName;
        /// <summary>
        /// Keyed by (group, name); the first definition stored for a key is the one uploaded.
        /// </summary>
        private Dictionary<(string, string), MeasurementDefinition> _measurementDefinitions = new Dictionary<(string, string), MeasurementDefinition>();
        private Dictionary<(string, string), PropertyDefinition> _propertyDefinitions = new Dictionary<(string, string), PropertyDefinition>();
        private List<Measurement> _measurements = new List<Measurement>();
        private List<Property> _properties = new List<Property>();

        public UploadRequestBuilder(string datasetName)
        {
            _datasetName = datasetName;
        }

        private void RecordProperty(string group, string name, PropertyType type, string value)
        {
            var propertyDefinition = new PropertyDefinition() { Name = name, Group = group, PropertyType = type };
            // Recording a name again with the same type just adds another value. A different type,
            // such as "Temp" first as Integer then as Decimal, throws ArgumentException before
            // anything is added.
            if (!_propertyDefinitions.ContainsKey((group, name)))
            {
                _propertyDefinitions[(group, name)] = propertyDefinition;
            }
            else if (_propertyDefinitions[(group, name)].PropertyType != type)
            {
                throw new ArgumentException($"Property {name} is already recorded as {_propertyDefinitions[(group, name)].PropertyType}", nameof(type));
            }
            _properties.Add(new Keysight.N8844A.Property() { PropertyDefinitionName = propertyDefinition.Name, PropertyDefinitionGroup = propertyDefinition.Group, Value = value });
        }

        public void RecordTextProperty(string propertyName, string value)
        {
            RecordTextProperty(null, propertyName, value);
        }

        public void RecordTextProperty(string propertyGroup, string propertyName, string value)
        {
            RecordProperty(propertyGroup, propertyName, PropertyType.Text, value);
        }

        public void RecordBooleanProperty(string propertyName, bool value)
        {
            RecordBooleanProperty(null, propertyName, value);
        }

        public void RecordBooleanProperty(string propertyGroup, string propertyName, bool value)
        {
            // bool.ToString gives "True" or "False".
            RecordProperty(propertyGroup, propertyName, PropertyType.Boolean, value.ToString());
        }

        public void RecordIntegerProperty(string propertyName, int value)
        {
            RecordIntegerProperty(null, propertyName, value);
        }

        public void RecordIntegerProperty(string propertyGroup, string propertyName, int value)
        {
            // Invariant culture keeps the text independent of the machine's locale.
            RecordProperty(propertyGroup, propertyName, PropertyType.Integer, value.ToString(CultureInfo.InvariantCulture));
        }

        public void RecordDecimalProperty(string propertyName, double value)
        {
            RecordDecimalProperty(null, propertyName, value);
        }

        public void RecordDecimalProperty(string propertyGroup, string propertyName, double value)
        {
            // Invariant culture keeps a dot as the decimal separator, so 1.5 becomes "1.5" on any
            // locale.
            RecordProperty(propertyGroup, propertyName, PropertyType.Decimal, value.ToString(CultureInfo.InvariantCulture));
        }

        public void RecordDatetimeProperty(string propertyName, DateTime value)
        {
            RecordDatetimeProperty(null, propertyName, value);
        }

        public void RecordDatetimeProperty(string propertyGroup, string propertyName, DateTime value)
        {
            // The "o" round-trip format keeps full precision and the DateTime kind.
            RecordProperty(propertyGroup, propertyName, PropertyType.DateTime, value.ToString("o", CultureInfo.InvariantCulture));
        }

        public void RecordVersionProperty(string propertyName, Version value)
        {
            RecordVersionProperty(null, propertyName, value);
        }

        public void RecordVersionProperty(string propertyGroup, string propertyName, Version value)
        {
            // For example, new Version(1, 2, 3) becomes "1.2.3".
            RecordProperty(propertyGroup, propertyName, PropertyType.Version, value.ToString());
        }

        public void RecordScalarMeasurement(string name, double? lowerLimit, double? upperLimit, string units, double value)
        {
            RecordScalarMeasurement(null, name, lowerLimit, upperLimit, units, value);
        }

        public void RecordScalarMeasurement(string groupName, string name, double? lowerLimit, double? upperLimit, string units, double value)
        {
            var measurementDefinition = new MeasurementDefinition() { Group = groupName, Name = name, Configuration = new ScalarConfiguration() { LowerLimit = lowerLimit, UpperLimit = upperLimit, Units = units }.ToJObject() };
            // Only the first call for a (group, name) pair sets limits and units; later calls with
            // different ones still add values under that first definition.
            if (!_measurementDefinitions.ContainsKey((groupName, name)))
            {
                _measurementDefinitions[(groupName, name)] = measurementDefinition;
            }
            _measurements.Add(new Measurement() { MeasurementDefinitionGroup = measurementDefinition.Group, MeasurementDefinitionName = measurementDefinition.Name, Value = new ScalarMeasurement() { Value = value }.ToJObject() });

        }

        public DatasetUploadRequest Build()
        {
            // The definition lists are copied, but the measurement and property lists are the
            // builder's own, so recording after Build also changes the returned request's single
            // event.
            return new DatasetUploadRequest()
            {
                DatasetName = _datasetName,
                MeasurementDefinitions = _measurementDefinitions.Values.ToList(),
                PropertyDefinitions = _propertyDefinitions.Values.ToList(),
                MeasurementEvents = new List<MeasurementEvent>()
                {
                    new MeasurementEvent()
                    {
                        Measurements = _measurements,
                        Properties = _properties
                    }
                }
            };
        }
    }
    
}
