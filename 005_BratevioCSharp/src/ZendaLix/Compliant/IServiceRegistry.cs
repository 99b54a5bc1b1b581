namespace Keysight.ZendaLix {

  /// <summary>
  /// Interface for service registration
  /// </summary>
  public interface IServiceRegistry {

    /// <summary>
    /// Registers the provided service
    /// </summary>
    /// <param name="serviceName">The name of the service</param>
    /// <param name="type">The type of the service</param>
    /// <param name="port">The port the service is running on</param>
    void Register(string serviceName, ZendaLixServiceType type, int port);

    /// <summary>
    /// Removes the given service (if it was registered)
    /// </summary>
    /// <param name="serviceName">The name of the service</param>
    /// <param name="type">The type of the service</param>
    void Remove(string serviceName, ZendaLixServiceType type);

  }

}
