using System;

namespace Keysight.Ccl.Licensing.Api.Device
{
    #pragma warning disable 1591 // Ignore missing documentation warnings

    /// <summary>
    /// Indicates if all features in a license file are/would be installed/recognized on a certain device.
    /// </summary>
    /// <remarks>Flags are combinable.</remarks>
    [Flags]
    internal enum DeviceLicenseInstallationStatus
    {
        /// <summary>
        /// The status is OK.
        /// </summary>
        Ok = 0x00,

        /// <summary>
        /// One or more feature is not signed.
        /// </summary>
        NotSigned = 0x01,

        /// <summary>
        /// One or more feature is not bound to a device.
        /// </summary>
        NotDeviceFeature = 0x02,

        /// <summary>
        /// One or more feature has a non-device-related format.
        /// </summary>
        UnsupportedFormat = 0x04,

        /// <summary>
        /// One or more feature is bound to another device.
        /// </summary>
        WrongDevice = 0x08,

        /// <summary>
        /// No license features are contained.
        /// </summary>
        NoFeatures = 0x100,

        /// <summary>
        /// The license contains features with different device bindings.
        /// </summary>
        MultipleDevices = 0x200,
    }

    /// <summary>
    /// Additional information for device licenses
    /// </summary>
    public class DeviceLicenseInfo
    {
        /// <summary>
        /// Set only at construction; the class exposes read-only getters and no setters.
        /// </summary>
        private readonly string feature;
        private readonly string version;
        /// <summary>
        /// Comparing this number orders 9.5 below 10.0, while an ordinal compare of the version
        /// strings puts "10.0" before "9.5".
        /// </summary>
        private readonly double doubleVersion;
        /// <summary>
        /// Typed as ValueType, so the value is boxed and callers must check or cast its type before
        /// using it as a date.
        /// </summary>
        private readonly ValueType expirationDate;

        /// <summary>
        /// License feature name
        /// </summary>
        public string Feature
        {
            get { return feature; }
        }

        /// <summary>
        /// License feature version
        /// </summary>
        public string Version
        {
            get { return version; }
        }

        /// <summary>
        /// License feature version
        /// </summary>
        public double VersionAsDouble
        {
            get { return doubleVersion; }
        }

        /// <summary>
        /// License feature expiration date
        /// </summary>
        public ValueType ExpirationDate
        {
            get { return expirationDate; }
        }
    }

    #pragma warning restore 1591 // Ignore missing documentation warnings
}
