/*
 * Holds the version and flags a repository reports, plus the measurement type names it accepts.
 */
using System;
using System.Linq;

namespace Keysight.N8844A
{
    public class MeasurementRepositoryCapabilities
    {
        private string[] _supportedMeasurementTypes;

        public string Version { get; internal set; }

        public bool SupportsAnalysis { get; internal set; }

        public bool RequiresAuthentication { get; internal set; }

        internal MeasurementRepositoryCapabilities(string[] supportedMeasurementTypes)
        {
            _supportedMeasurementTypes = supportedMeasurementTypes;
        }

        public bool CanHandleMeasurementType(string measurementType)
        {
            // The argument is lowercased before an exact match, so only entries stored in
            // lowercase can match.
            return _supportedMeasurementTypes.Contains(measurementType.ToLower());
        }
    }
}
