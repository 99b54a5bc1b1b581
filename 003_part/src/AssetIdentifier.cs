namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// Model and serial number of a device.
    /// </summary>
    public class AssetIdentifier
    {
        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }
    }
}
