namespace Keysight.Ccl.Licensing.Api.Full
{
    /// <summary>
    /// Levels of the licensing instrumentation messages.
    /// </summary>
    public enum AgilentInstrumentationLevel
    {
        /// <summary>
        /// The name of the level becomes part of the trace category.
        /// </summary>
        Debug,
        Info,
        Error,
    }
}
