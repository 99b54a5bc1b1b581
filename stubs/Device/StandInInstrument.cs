// Stand-in for a licensed Keysight instrument, which is hardware and cannot be had here. A plain device
// behind IDeviceHandle: model, serial number and hardware identifier, its own RSA key that signs its
// identifiers with the nonce it is given, and the features installed on it, kept in memory.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Keysight.Ccl.Licensing.Api.Device;

namespace DeviceStandIn
{
    public sealed class StandInInstrument : IDeviceHandle
    {
        private readonly RSA key = RSA.Create(2048);
        private readonly List<string> features = new List<string>();

        public StandInInstrument(string modelNumber, string serialNumber, long hardwareIdentifier)
        {
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            HardwareIdentifier = hardwareIdentifier;
        }

        public string ModelNumber { get; }

        public string SerialNumber { get; }

        public long HardwareIdentifier { get; }

        public DeviceIdentifiers GetIdentifiers(byte[] nonce)
        {
            var identifiers = new DeviceIdentifiers
            {
                HardwareIdentifier = HardwareIdentifier,
                AssetIdentifier = new AssetIdentifier { ModelNumber = ModelNumber, SerialNumber = SerialNumber }
            };
            if (nonce != null)
            {
                identifiers.Signature = key.SignData(identifiers.Serialize().Concat(nonce).ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            return identifiers;
        }

        public DeviceCapabilities GetCapabilities()
        {
            return new DeviceCapabilities { PublicKey = key.ExportSubjectPublicKeyInfo(), NonceLength = 16 };
        }

        public IReadOnlyCollection<string> GetInstalledFeatures()
        {
            return features.ToList();
        }

        public void InstallFeature(string featureText)
        {
            if (!features.Contains(featureText))
            {
                features.Add(featureText);
            }
        }

        public void RemoveFeature(string featureText)
        {
            features.Remove(featureText);
        }
    }
}
