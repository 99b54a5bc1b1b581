namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// What a device offers for checking its identifiers.
    /// </summary>
    public class DeviceCapabilities
    {
        /// <summary>The device's RSA public key (SubjectPublicKeyInfo, DER).</summary>
        public byte[] PublicKey { get; set; }

        /// <summary>The length, in bytes, of the nonce the device signs with its identifiers.</summary>
        public int NonceLength { get; set; }
    }
}
