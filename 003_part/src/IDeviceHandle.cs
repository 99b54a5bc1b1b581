using System.Collections.Generic;

namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// A handle to a licensed device: its identifiers, its capabilities and the license features installed on it.
    /// </summary>
    public interface IDeviceHandle
    {
        /// <summary>
        /// Returns the device's identifiers; when a nonce is given they are signed with the device's key over
        /// <see cref="DeviceSerializableSigned.Serialize"/> followed by the nonce.
        /// </summary>
        DeviceIdentifiers GetIdentifiers(byte[] nonce);

        /// <summary>Returns the device's public key and the nonce length it expects.</summary>
        DeviceCapabilities GetCapabilities();

        /// <summary>Returns the license text of each feature installed on the device.</summary>
        IReadOnlyCollection<string> GetInstalledFeatures();

        /// <summary>Installs a feature given by its license text.</summary>
        void InstallFeature(string featureText);

        /// <summary>Removes an installed feature given by its license text.</summary>
        void RemoveFeature(string featureText);
    }
}
