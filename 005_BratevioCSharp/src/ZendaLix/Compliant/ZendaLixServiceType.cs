namespace Keysight.ZendaLix {

  /// <summary>
  /// The type of IPC function used
  /// </summary>
  public enum ZendaLixServiceType {
    /// <summary>
    /// The service can handle a simple message, and returns one message
    /// </summary>
    Simple = 0,
    /// <summary>
    /// The service can handle a simple message, and streams results back
    /// </summary>
    ServerSideStreaming = 1,
  }

}
