using System;
using System.Diagnostics;
using System.IO;

namespace Keysight.Ccl.Licensing.Api.Full
{
    /// <summary>
    /// Settings and instrumentation shared by the licence providers.
    /// </summary>
    public static class AgilentLicenseProvider
    {
        /// <summary>
        /// Directory holding the installed licence files: the KEYSIGHT_LICENSE_PATH environment variable,
        /// else Keysight/Licensing under this machine's common application data.
        /// </summary>
        public static string LicensePath { get; } = Environment.GetEnvironmentVariable("KEYSIGHT_LICENSE_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Keysight", "Licensing");

        /// <summary>Writes an instrumentation message to the trace listeners.</summary>
        public static void InstrumentationWrite(AgilentInstrumentationLevel level, string format, params object[] args)
        {
            // With no arguments the format is written as it is, so braces in it need no escaping;
            // the category reads "Licensing Debug", "Licensing Info" or "Licensing Error".
            Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args), "Licensing " + level);
        }
    }
}
