using System;
using Keysight.Ccl.Licensing.Api.Full;

/// <summary>
/// Traces the start and end of sections of code.  
/// </summary>
/// <remarks>
/// Intended for use in a "using" scope, but if you want you can Dispose within a
/// single scope as many times as you like.
/// </remarks>
internal class ScopeTracer : IDisposable
{
    /// <summary>
    /// Code begins
    /// </summary>
    public ScopeTracer(string format, params object[] args)
    {
        // Formatted once here, so the exit line repeats exactly the entry title. A format naming
        // more arguments than were given throws FormatException.
        string blockTitle = string.Format(format, args);
        this.blockTitle = blockTitle;
        // Written at once, so the tracer must be created where the section really begins.
        AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Info, @"Tracer: Entering {0}", blockTitle);
    }
    /// <summary>
    /// Code ends
    /// </summary>
    private void CleanUp()
    {
        AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Info, @"Tracer: Exiting {0}", blockTitle);
    }
    #region IDisposable Members
    /// <summary>Free unmanaged resources.</summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Nothing guards against repeats: every Dispose writes one more Exiting line.
            CleanUp();
        }
    }
    /// <summary>
    /// Frees any used resources.
    /// Called automatically if a Dispose pattern 
    /// is used (e.g. within a using block).
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
        Dispose(true);
        // The class declares no finalizer, so this only matters to a subclass that adds one.
        GC.SuppressFinalize(this);
    }
    #endregion
    #region Private Declarations
    private string blockTitle;
    #endregion Private Declarations
}
