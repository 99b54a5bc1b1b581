/*
 * Requires an assembly or file to carry a digital signature whose certificate issuer and subject
 * organization match fixed patterns, and throws SecurityException otherwise. Each check first
 * requires Wintrust.a to return true for the path, then builds an X509Certificate2 from the file,
 * then runs VerifyInCertificate for the issuer and then the subject. VerifyAssembly remembers
 * passed assemblies by hash code and VerifyFileOnce remembers passed paths, so repeated calls
 * return early; VerifyFile checks every time. Entries are added only after every check succeeds,
 * so a failed item is checked again on the next call.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;

internal static partial class SignatureValidator
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "For future expansion, and to avoid affecting existing code.")]
    internal static void VerifyAssembly(Assembly assembly, SignatureCheckOptions options)
    {
        X509Certificate2 certificate = null;
        Exception loadException;

        int assemblyHash = assembly.GetHashCode();
        // Returns before any check when an assembly with this hash code has already passed.
        if (registeredAssemblies.Contains(assemblyHash))
        {
            return;
        }

        loadException = null;
        certificate = null;

        if (Wintrust.a(assembly.Location))
        {
            try
            {
                certificate = new X509Certificate2(assembly.Location);
            }
            catch (CryptographicException ex)
            {
                loadException = ex;
                certificate = null;
            }
        }
        else
        {
            // The parameterless Win32Exception captures the last Win32 error, which becomes the
            // inner cause of the SecurityException below.
            loadException = new System.ComponentModel.Win32Exception();
        }

        // Reached both when Wintrust.a returns false and when the certificate could not be built;
        // loadException holds the reason in either case.
        if (certificate == null)
        {
            throw new System.Security.SecurityException(
                "Assembly " + assembly.GetName().Name + " does not appear to be signed with a valid digital certificate",
                loadException);
        }

        String asmName = assembly.GetName().ToString();

        VerifyInCertificate(asmName, "issuer", issuerValidator, certificate.Issuer);
        VerifyInCertificate(asmName, "subject", subjectValidator, certificate.Subject);

        // Recorded only after both certificate checks, since either one throws on failure.
        registeredAssemblies.Add(assemblyHash);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
    internal static void VerifyFileOnce(string path)
    {
        // Path comparison ignores case, so "C:\A.dll" and "c:\a.dll" share one entry.
        if (!registeredLibraries.ContainsKey(path))
        {
            VerifyFile(path);

            //
            // Add a null value, which doesn't matter.
            //
            registeredLibraries.Add(path, null);
        }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
    internal static void VerifyFile(string path)
    {
        X509Certificate2 certificate;
        string fileName;
        Exception loadException;

        loadException = null;
        certificate = null;

        if (Wintrust.a(path))
        {
            try
            {
                certificate = new X509Certificate2(path);
            }
            catch (CryptographicException ex)
            {
                loadException = ex;
                certificate = null;
            }
        }
        else
        {
            loadException = new System.ComponentModel.Win32Exception();
        }

        fileName = System.IO.Path.GetFileName(path);

        if (certificate == null)
        {
            throw new System.Security.SecurityException(
                "File " + fileName +
                    " does not appear to be signed with a valid digital certificate",
                loadException);
        }

        // A failure message names only the bare file name, not the full path.
        VerifyInCertificate(fileName, "issuer", issuerValidator, certificate.Issuer);
        VerifyInCertificate(fileName, "subject", subjectValidator, certificate.Subject);
    }

    // Verifies that the X509 certificate's Issuer or Subject matches the expected pattern.
    private static void VerifyInCertificate(string fileName, string certificatePart, System.Text.RegularExpressions.Regex validator, string certificateString)
    {
        // Create a match for the regular expression.
        System.Text.RegularExpressions.Match match = validator.Match(certificateString);

        // Verify the match was successful.
        if (!match.Success || match.Length < 18)
        {
            // Thrown when the pattern is absent or the matched text is shorter than 18 characters;
            // the message names the certificate part and the file.
            throw new System.Security.SecurityException(
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Cannot validate {0} for assembly: {1}.", certificatePart, fileName));
        }
    }

    /// <summary>
    /// Matches O= with an optional opening quote, one of the listed organization names, then a
    /// comma or a closing quote, so a longer name that only begins with a listed one does not match
    /// at that point.
    /// </summary>
    static System.Text.RegularExpressions.Regex issuerValidator = new System.Text.RegularExpressions.Regex(
        @"O=""?(VeriSign, Inc[.]|Symantec Corporation|DigiCert, Inc[.])[,""]",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>
    /// Same shape as the issuer pattern, applied to the subject's organization names.
    /// </summary>
    static System.Text.RegularExpressions.Regex subjectValidator = new System.Text.RegularExpressions.Regex(
        @"O=""?(Keysight Technologies, Inc[.]|Agilent Technologies, Incorporated)[,""]",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant);

    /// <summary>
    /// Holds Assembly.GetHashCode values, not names, of assemblies that passed.
    /// </summary>
    static List<int> registeredAssemblies = new List<int>();

    static Dictionary<string, object> registeredLibraries =
        new Dictionary<string, object>(
            StringComparer.OrdinalIgnoreCase);

    #pragma warning disable 1591 // Ignore missing documentation warnings
    /// <summary>
    /// Combinable flags; DeviceClient.GetValidFeatures passes Strict.
    /// </summary>
    [Flags]
    internal enum SignatureCheckOptions
    {
        Issuer = 0x01,
        Subject = 0x02,
        Strict = 0x04,
    }
    #pragma warning restore 1591 // Ignore missing documentation warnings

    private static partial class Wintrust
    {
        private static class NativeMethods
        {
            /// <summary>
            /// SetLastError makes the runtime keep this call's Win32 error for
            /// Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern unsafe int WinVerifyTrust([In] void* options, [In] le* pGUIDAction, [In] sc* pWinTrustData);
        }
    }
}
