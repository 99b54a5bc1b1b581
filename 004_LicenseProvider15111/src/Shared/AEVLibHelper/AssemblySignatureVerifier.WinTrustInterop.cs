/*
 * Builds the native structures WinVerifyTrust expects for checking one file's Authenticode
 * signature, pins the path string for the call and maps the result to a bool, with zero meaning
 * trusted.
 */
using System;
using System.Runtime.InteropServices;

internal static partial class AssemblySignatureVerifier
{
    private static partial class WinTrustInterop
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct GUID
        {
            public Guid Value;
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so the native API reads them at
        /// the offsets it defines.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public char* pcwszFilePath;
            public IntPtr hFile;
            public GUID* pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal unsafe struct WINTRUST_DATA
        {
            public uint cbStruct;
            public void* pPolicyCallbackData;
            public void* pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public WINTRUST_FILE_INFO* pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public char* pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public void* pSignatureSettings;
        }

        private const uint WTD_UI_NONE = 2;
        private const uint WTD_CHOICE_FILE = 1;
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Asks Windows' trust API whether the file carries a valid Authenticode signature;
        /// false where that API is absent.
        /// </summary>
        internal static unsafe bool VerifyTrust(string path)
        {
            // The pinned pointer is valid only inside this block, so the structures that point at
            // it and the call itself must stay within it.
            fixed (char* file = path)
            {
                // Each cbStruct holds its own struct's size, which the API uses to tell which
                // fields are present; fields left unset stay zero.
                var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)sizeof(WINTRUST_FILE_INFO), pcwszFilePath = file };
                var data = new WINTRUST_DATA { cbStruct = (uint)sizeof(WINTRUST_DATA), dwUIChoice = WTD_UI_NONE, dwUnionChoice = WTD_CHOICE_FILE, pFile = &fileInfo };
                var action = new GUID { Value = GenericVerifyV2 };
                try
                {
                    // A window handle of -1 tells WinVerifyTrust there is no interactive user; any
                    // nonzero result is a failure code and yields false.
                    return WinTrustApi.WinVerifyTrust((void*)-1, &action, &data) == 0;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
            }
        }
    }
}
