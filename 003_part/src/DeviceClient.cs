using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Keysight.Ccl.Licensing.Api.Device
{
    public sealed partial class DeviceClient
    {
        /// <summary>
        /// Creates a client for a device; the device's signed identifiers are read and checked.
        /// </summary>
        /// <param name="deviceHandle">The device.</param>
        /// <param name="attributeExpression">Current device attributes.</param>
        /// <exception cref="System.Security.SecurityException">The device's identifiers do not verify.</exception>
        public DeviceClient(IDeviceHandle deviceHandle, string attributeExpression)
        {
            if (deviceHandle == null)
            {
                throw new ArgumentNullException("deviceHandle");
            }
            if (attributeExpression == null)
            {
                throw new ArgumentNullException("attributeExpression");
            }

            backend = new global::DeviceBackend(deviceHandle);
            // The process id prefix lets the start-up clean-up find files whose owner is gone; the
            // GUID gives each client in a process its own file.
            licenseRequestFileLocation = Path.Combine(DataDirectory, GetId(Process.GetCurrentProcess()) + "-" + Guid.NewGuid().ToString("N") + ".lic");
            // A forced read; if verification fails, the constructor throws and no client is
            // returned.
            ResolveIdentifiers(true);
        }

        /// <summary>
        /// Returns the installed license features ("name version") that are valid on the device, of at least the given version.
        /// </summary>
        /// <param name="version">The lowest version to return, or null for all.</param>
        internal IReadOnlyCollection<string> GetValidFeatures(string version)
        {
            return backend.GetValidFeatures(version);
        }

        /// <summary>
        /// Installs a license file whose status for this device is Ok; refuses any other with its status.
        /// </summary>
        internal void Install(LicenseFile licenseFile)
        {
            // The status is taken for this client before the device is changed.
            DeviceLicenseInstallationStatus status = licenseFile.GetStatusFor(this);
            if (status != DeviceLicenseInstallationStatus.Ok)
            {
                throw new InvalidOperationException(string.Format("The license file {0} cannot be installed on this device: {1}.", licenseFile.FileName, status));
            }
            backend.Install(licenseFile.Contents);
        }

        /// <summary>
        /// Installs a license file on each device after checking that it can be installed on all of them.
        /// </summary>
        internal static void Install(IReadOnlyCollection<DeviceClient> deviceClients, LicenseFile licenseFile)
        {
            // Every device is checked before any is changed; an empty collection does nothing.
            DeviceClient refused = deviceClients.FirstOrDefault(c => licenseFile.GetStatusFor(c) != DeviceLicenseInstallationStatus.Ok);
            if (refused != null)
            {
                // Throws with that device's status before any device is changed.
                refused.Install(licenseFile);
            }
            foreach (DeviceClient client in deviceClients)
            {
                client.Install(licenseFile);
            }
        }

        /// <summary>A random nonce of the length the device expects.</summary>
        internal byte[] CreateNonce()
        {
            // The length comes from the device's capabilities; a length of zero gives an empty
            // nonce.
            byte[] nonce = new byte[backend.GetCapabilities().NonceLength];
            // Filled from the cryptographic random number generator.
            RandomNumberGenerator.Fill(nonce);
            return nonce;
        }
    }
}
