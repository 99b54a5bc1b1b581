namespace Keysight.ZendaLix {

  using System.Net;

  /// <summary>
  /// Interface to resolve IPC service locations
  /// </summary>
  public interface IServiceResolver {

    /// <summary>
    /// Returns the location where the service can be reached
    /// </summary>
    /// <remarks>
    /// Usually the IP address returned will be loopback
    /// </remarks>
    /// <param name="serviceName">Name of the service</param>
    /// <param name="type">Type of the service</param>
    /// <returns>The location of the service</returns>
    IPEndPoint Resolve(string serviceName, ZendaLixServiceType type);

  }
}
