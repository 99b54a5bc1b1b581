using System.Text;

namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// The identifiers a license feature can be bound to: hardware identifier, model number and serial number.
    /// </summary>
    public class DeviceIdentifiers : DeviceSerializableSigned
    {
        public long HardwareIdentifier { get; set; }

        public AssetIdentifier AssetIdentifier { get; set; } = new AssetIdentifier();

        public override byte[] Serialize()
        {
            return Encoding.UTF8.GetBytes(HardwareIdentifier + "\n" + AssetIdentifier.ModelNumber + "\n" + AssetIdentifier.SerialNumber);
        }
    }
}
