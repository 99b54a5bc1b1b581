/*
 * Checks a file's signature through Windows' WinVerifyTrust with the generic verify action. The
 * file-info struct points at the pinned path, the data struct points at the file-info struct, and
 * both live on the stack only for the duration of the call, so nothing outlives the fixed block.
 */
using System;
using System.Runtime.InteropServices;

internal static partial class SignatureValidator
{
    private static partial class Wintrust
    {
        private const uint UiNone = 2;
        private const uint ChoiceFile = 1;
        private static readonly Guid genericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>Asks Windows' trust API whether the file is validly signed; false where that API is absent.</summary>
        internal static unsafe bool a(string path)
        {
            // Pinning keeps the path's characters in place while native code reads them, and a
            // pinned C# string ends in a null character, so the API sees a terminated path.
            fixed (char* file = path)
            {
                // Each size field is set with sizeof so the API can tell which layout it was
                // given; every field not assigned here stays zero.
                sf fileInfo = new sf { size = (uint)sizeof(sf), path = file };
                sc data = new sc { size = (uint)sizeof(sc), uiChoice = UiNone, unionChoice = ChoiceFile, file = &fileInfo };
                le action = new le { value = genericVerifyV2 };
                try
                {
                    // The handle value of -1 is the API's marker for running with no window to
                    // show UI on; only a result of zero counts as a verified signature, and any
                    // other code returns false.
                    return NativeMethods.WinVerifyTrust((void*)-1, &action, &data) == 0;
                }
                catch (DllNotFoundException)
                {
                    // Where the trust library cannot be loaded, the file counts as unsigned
                    // instead of the exception reaching the caller.
                    return false;
                }
            }
        }
    }
}

/// <summary>GUID of a trust action.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct le
{
    public Guid value;
}

/// <summary>WINTRUST_FILE_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct sf
{
    public uint size;
    /// <summary>
    /// Points into the caller's pinned string, so this struct is only valid inside that fixed
    /// block.
    /// </summary>
    public char* path;
    public IntPtr handle;
    public le* knownSubject;
}

/// <summary>WINTRUST_DATA.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct sc
{
    public uint size;
    public void* policyCallbackData;
    public void* sipClientData;
    public uint uiChoice;
    public uint revocationChecks;
    public uint unionChoice;
    public sf* file;
    public uint stateAction;
    public IntPtr stateData;
    public char* urlReference;
    public uint providerFlags;
    public uint uiContext;
    public void* signatureSettings;
}
