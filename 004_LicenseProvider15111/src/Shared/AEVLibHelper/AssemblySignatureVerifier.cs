/*
 * Checks that an assembly or file carries a trusted Authenticode signature from an expected
 * publisher. WinVerifyTrust must pass first, and then the signer certificate is loaded and its
 * issuer and subject organization are matched against fixed patterns. Any failure throws
 * SecurityException. Verified assemblies are cached by hash code and verified files by path,
 * ignoring case, in static collections that are used without locking.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

/// <summary>
/// Checks that assemblies and files carry a valid digital signature from the expected publisher.
/// </summary>
internal static partial class AssemblySignatureVerifier
{
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "For future expansion, and to avoid affecting existing code.")]
    internal static void VerifyAssemblySignature(Assembly assembly, VerificationOptions options)
    {
        // The cache key is the assembly's hash code, so after one success, later calls for the
        // same assembly return immediately.
        int hash = assembly.GetHashCode();
        if (verifiedAssemblies.Contains(hash))
        {
            return;
        }

        Exception error = null;
        X509Certificate2 certificate = null;
        // When the trust check fails, the parameterless Win32Exception captures the last Win32
        // error code as the inner cause.
        if (WinTrustInterop.VerifyTrust(assembly.Location))
        {
            try
            {
                // Reads the signer certificate embedded in the signed file.
                certificate = new X509Certificate2(assembly.Location);
            }
            catch (CryptographicException ex)
            {
                error = ex;
                certificate = null;
            }
        }
        else
        {
            error = new Win32Exception();
        }

        // A null certificate covers both failure routes, and the captured error becomes the inner
        // exception.
        if (certificate == null)
        {
            throw new SecurityException("Assembly " + assembly.GetName().Name + " does not appear to be signed with a valid digital certificate", error);
        }

        string assemblyName = assembly.GetName().ToString();
        CheckCertificateField(assemblyName, "issuer", issuerPattern, certificate.Issuer);
        CheckCertificateField(assemblyName, "subject", subjectPattern, certificate.Subject);
        // The hash is added only after both field checks pass, so a failed assembly is checked
        // again on the next call.
        verifiedAssemblies.Add(hash);
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
    internal static void VerifyFileCached(string path)
    {
        if (!verifiedFiles.ContainsKey(path))
        {
            VerifyFileSignature(path);
            // The dictionary serves as a set with null values; a path is recorded only after
            // VerifyFileSignature returns without throwing.
            verifiedFiles.Add(path, null);
        }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
    internal static void VerifyFileSignature(string path)
    {
        Exception error = null;
        X509Certificate2 certificate = null;
        if (WinTrustInterop.VerifyTrust(path))
        {
            try
            {
                certificate = new X509Certificate2(path);
            }
            catch (CryptographicException ex)
            {
                error = ex;
                certificate = null;
            }
        }
        else
        {
            error = new Win32Exception();
        }

        string fileName = Path.GetFileName(path);
        if (certificate == null)
        {
            throw new SecurityException("File " + fileName + " does not appear to be signed with a valid digital certificate", error);
        }

        CheckCertificateField(fileName, "issuer", issuerPattern, certificate.Issuer);
        CheckCertificateField(fileName, "subject", subjectPattern, certificate.Subject);
    }

    private static void CheckCertificateField(string name, string field, Regex pattern, string value)
    {
        Match match = pattern.Match(value);
        // Rejects the value when the pattern does not match or the matched text is shorter than 18
        // characters.
        if (!match.Success || match.Length < 18)
        {
            throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Cannot validate {0} for assembly: {1}.", field, name));
        }
    }

    /// <summary>
    /// Matches O= with an optional quote, then one of the listed organization names, followed by a
    /// comma or quote.
    /// </summary>
    private static Regex issuerPattern = new Regex("O=\"?(VeriSign, Inc[.]|Symantec Corporation|DigiCert, Inc[.])[,\"]", RegexOptions.CultureInvariant);
    private static Regex subjectPattern = new Regex("O=\"?(Keysight Technologies, Inc[.]|Agilent Technologies, Incorporated)[,\"]", RegexOptions.CultureInvariant);
    private static List<int> verifiedAssemblies = new List<int>();
    private static Dictionary<string, object> verifiedFiles = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Flag values that can be combined; VerifyAssemblySignature accepts them but does not read
    /// them.
    /// </summary>
    [Flags]
    internal enum VerificationOptions
    {
        Primary = 1,
        Secondary = 2,
        Caller = 4,
    }

    private static partial class WinTrustInterop
    {
        private static class WinTrustApi
        {
            /// <summary>
            /// SetLastError keeps the failure code of WinVerifyTrust available to
            /// Marshal.GetLastWin32Error and to Win32Exception.
            /// </summary>
            [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern unsafe int WinVerifyTrust([In] void* hwnd, [In] GUID* actionId, [In] WINTRUST_DATA* data);
        }
    }
}
