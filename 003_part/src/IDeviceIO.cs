namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// A transport through which devices of a kind are reached; implementations are found among the loaded assemblies.
    /// </summary>
    public interface IDeviceIO
    {
    }
}
