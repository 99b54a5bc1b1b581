namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// Device data that the device signs.
    /// </summary>
    public abstract class DeviceSerializableSigned
    {
        /// <summary>The device's signature over <see cref="Serialize"/> followed by the nonce; null when unsigned.</summary>
        public byte[] Signature { get; set; }

        /// <summary>The bytes that the signature covers, before the nonce.</summary>
        public abstract byte[] Serialize();
    }
}
