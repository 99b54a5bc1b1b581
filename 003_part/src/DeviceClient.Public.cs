#define CODE_ANALYSIS

using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

namespace Keysight.Ccl.Licensing.Api.Device
{
    /// <summary>
    /// Encapsulates a device client.
    /// </summary>
    /// <remarks>
    /// <para>Disposing is not required, but it will invalidate the instance and trigger an immediate clean-up of all files used for transferring license data to and from the machine. For best results, the application code should not wait for the garbage collector to invoke this method. The method is not thread-safe.</para>
    /// </remarks>
    public sealed partial class DeviceClient : IDisposable
    {
        /// <summary>
        /// Under the user's temp path, so it is shared by every process of that user.
        /// </summary>
        internal static readonly string DataDirectory;
        internal readonly bool unsafeMode;
        internal global::DeviceBackend backend;
        private static object lockForTmp;
        private string licenseRequestFileLocation;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static DeviceClient()
        {
            // On first use of the type, deletes each .lic file whose name prefix is not among the
            // ids computed for the running processes.
            DataDirectory = Path.Combine(Path.GetTempPath(), "Keysight", "Device");
            lockForTmp = new object();
            try
            {
                if (!Directory.Exists(DataDirectory))
                {
                    // Nothing to clean yet; SaveLicenseFile creates the directory.
                    return;
                }

                string[] files = Directory.GetFiles(DataDirectory, "*.lic");

                if (files.Length == 0)
                {
                    return;
                }

                HashSet<string> procs = new HashSet<string>();

                Process[] processes = Process.GetProcesses();
                for (int i = 0; i < processes.Length; i++)
                {
                    Process proc = processes[i];
                    procs.Add(GetId(proc));
                }

                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    // The prefix before the first '-' is the 4-digit hex id written by the
                    // constructor; a GUID in "N" format contains no '-'.
                    string id = Path.GetFileNameWithoutExtension(file).Split('-')[0];
                    if (!procs.Contains(id))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        void Cleanup()
        {
            // The lock serializes deletion with other clients in this process. Errors are ignored,
            // and a leftover file is left for the start-up clean-up.
            using (new MonitorLock(lockForTmp))
            {
                try
                {
                    if (File.Exists(licenseRequestFileLocation))
                        File.Delete(licenseRequestFileLocation);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The device handle used for this client.
        /// </summary>
        public IDeviceHandle Handle
        {
            get { return backend.GetHandle(); }
        }

        internal global::DeviceBackend Wrapper
        {
            get { return backend; }
        }

        /// <summary>
        /// Returns a read-only collection of key and license version pairs describing the license features that are able to be installed on the device.
        /// </summary>
        /// <param name="deviceHandle">Device to query for device client support.</param>
        /// <param name="attributeExpression">Current device attributes.</param>
        /// <returns>
        /// A read-only collection of key, version pairs describing the valid license features that may be installed on the device.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IReadOnlyCollection<string> GetValidFeatures(IDeviceHandle deviceHandle, string attributeExpression)
        {
            // NoInlining keeps GetCallingAssembly pointing at the real caller; inlining could
            // report a different assembly.
            global::SignatureValidator.VerifyAssembly(Assembly.GetCallingAssembly(), global::SignatureValidator.SignatureCheckOptions.Strict);

            // In the overload called here, the caller check sees this library as the calling
            // assembly.
            return GetValidFeatures(deviceHandle, attributeExpression, null);
        }

        /// <summary>
        /// Returns a read-only collection of key and license version pairs describing the license features that are able to be installed on the device.
        /// </summary>
        /// <param name="deviceHandle">Device to query for device client support.</param>
        /// <param name="attributeExpression">Current device attributes.</param>
        /// <param name="version">The attribute version expression being evaluated.</param>
        /// <returns>
        /// A read-only collection of key, version pairs describing the valid license features that may be installed on the device.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="deviceHandle"/> is <see langword="null"/></exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="attributeExpression"/> is <see langword="null"/></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IReadOnlyCollection<string> GetValidFeatures(IDeviceHandle deviceHandle, string attributeExpression, string version)
        {
            // Arguments are checked before the signature check.
            if (deviceHandle == null)
            {
                throw new ArgumentNullException("deviceHandle");
            }

            if (attributeExpression == null)
            {
                throw new ArgumentNullException("attributeExpression");
            }

            global::SignatureValidator.VerifyAssembly(Assembly.GetCallingAssembly(), global::SignatureValidator.SignatureCheckOptions.Strict);

            IReadOnlyCollection<string> features;
            // A temporary client whose constructor reads and verifies the identifiers; disposing
            // it deletes any request file at its path.
            using (var client = new DeviceClient(deviceHandle, attributeExpression))
            {
                features = client.GetValidFeatures(version);
            }

            return features;
        }

        /// <summary>
        /// Removes the specified feature and any features with an older version.
        /// </summary>
        /// <param name="feature">The feature name of the license feature to remove.</param>
        /// <param name="minimumVersionToKeep">The minimum version that will remain installed.</param>
        /// <returns>A text explanation of the success or failure of the feature remove operation.</returns>
        public string RemoveFeature(string feature, string minimumVersionToKeep)
        {
            // No argument checks here; a null or empty minimumVersionToKeep removes every
            // installed version.
            return backend.RemoveFeature(feature, minimumVersionToKeep);
        }

        /// <summary>
        /// Installs the specified license.
        /// </summary>
        /// <param name="licenseFileContents">Right-to-Use License file contents.</param>
        /// <param name="licenseFileName">Right-to-Use License file name.</param>
        public void Install(string licenseFileContents, string licenseFileName)
        {
            if (licenseFileContents == null)
            {
                throw new ArgumentNullException("licenseFileContents");
            }
            if (licenseFileName == null)
            {
                throw new ArgumentNullException("licenseFileName");
            }

            // Whether the license suits this device is checked in the internal Install, which
            // throws when the status is not Ok.
            Install(new LicenseFile(licenseFileContents, licenseFileName));
        }

        /// <summary>
        /// Installs the specified license.
        /// </summary>
        /// <param name="deviceClients">Device clients to perform the install operation on.</param>
        /// <param name="licenseFileContents">Right-to-Use License file contents.</param>
        /// <param name="licenseFileName">Right-to-Use License file name.</param>
        public static void Install(IReadOnlyCollection<DeviceClient> deviceClients, string licenseFileContents, string licenseFileName)
        {
            if (deviceClients == null)
            {
                throw new ArgumentNullException("deviceClients");
            }
            if (licenseFileContents == null)
            {
                throw new ArgumentNullException("licenseFileContents");
            }
            if (licenseFileName == null)
            {
                throw new ArgumentNullException("licenseFileName");
            }

            Install(deviceClients, new LicenseFile(licenseFileContents, licenseFileName));
        }

        /// <summary>
        /// Installs an license.
        /// </summary>
        /// <param name="deviceClients">Devices to perform the install on.</param>
        /// <param name="licenseFile">Right-to-Use License file.</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public static void Install(IReadOnlyCollection<DeviceClient> deviceClients, FileInfo licenseFile)
        {
            if (deviceClients == null)
            {
                throw new ArgumentNullException("deviceClients");
            }
            if (licenseFile == null)
            {
                throw new ArgumentNullException("licenseFile");
            }

            global::DiskLicenseFile file = new global::DiskLicenseFile(licenseFile.FullName, false);

            Install(deviceClients, new LicenseFile(file));
        }

        private void VerifyUnsafe()
        {
            if (unsafeMode)
            {
                throw new InvalidOperationException("Not supported in unsafe mode.");
            }
        }

        internal static ICollection<IDeviceIO> GetDeviceIO(Action<string> loadBackOutPath)
        {
            return global::DeviceBackend.FindDeviceIO(loadBackOutPath);
        }

        internal DeviceIdentifiers ResolveIdentifiers(bool forceUpdateFromHelper)
        {
            DeviceIdentifiers identifiers = backend.GetLastIdentifiers();

            // no need to call helper if we have parsed it in the past and the helper was not supposed to return a signed result
            if (forceUpdateFromHelper || identifiers == null || (!unsafeMode && ((DeviceSerializableSigned)identifiers).Signature == null))
            {
                byte[] nonce = null;
                if (!unsafeMode)
                {
                    // A fresh nonce for each read, so a signed reply to an earlier read does not
                    // verify.
                    nonce = this.CreateNonce();
                }
                identifiers = backend.ReadIdentifiers(nonce);
                if (!unsafeMode)
                {
                    DeviceCapabilities capabilities = backend.GetCapabilities();
                    // Verify throws when the signature, nonce or key does not match.
                    global::DeviceIdentifierVerifier.Verify(identifiers, capabilities.PublicKey, capabilities.NonceLength, nonce);
                }
            }
            return identifiers;
        }

        internal long SaveLicenseFile()
        {
            // No effect when the directory already exists.
            Directory.CreateDirectory(DataDirectory);
            string request;
            if (backend.CanRequestLicense())
            {
                request = backend.GetLicenseRequest();
            }
            else
            {
                request = null;
            }

            if (request == null)
            {
                global::DiskLicenseFile.WriteEmptyRequest(licenseRequestFileLocation);
            }
            else if (request != null)
            {
                global::DiskLicenseFile.WriteRequest(licenseRequestFileLocation, request);
            }

            int length;
            if (request == null)
            {
                // -1 means no request could be formed, which keeps it apart from a zero-length
                // request.
                length = -1;
            }
            else
            {
                // The count is in UTF-8 bytes, not characters; for example, "DH=é" is 4 characters
                // and 5 bytes.
                length = Encoding.UTF8.GetBytes(request).Length;
            }
            return length;
        }

        private static string GetId(Process p)
        {
            // Hashes "name-pid" and truncates it to 16 bits, printed as 4 uppercase hex digits, so
            // 0x00AF becomes "00AF". Different processes can share an id.
            ushort id = (ushort)(p.ProcessName + "-" + p.Id).GetHashCode();
            return id.ToString("X4");
        }

        /// <summary>
        /// Clean-up runs only when disposing is true. Repeated calls are harmless because Cleanup
        /// tolerates a missing file.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Correctly disposes of all resources used by this device client instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
