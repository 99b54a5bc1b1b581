/*
 * Wraps license text and a file name and reports, as DeviceLicenseInstallationStatus flags,
 * whether each feature is signed, device-bound in the supported format and bound to one consistent
 * device. The constructor computes a device-independent status once. GetStatusFor returns that
 * status when it has any flag set, and otherwise recomputes it with the client's last identifiers
 * so that WrongDevice can also appear.
 */
using System;
using System.Collections.Specialized;
using Keysight.Ccl.Licensing.Api.Device;

internal sealed class LicenseFile
{
    private LicenseText contents;
    private string fileName;
    private DeviceLicenseInstallationStatus installationStatus;

    public LicenseFile(string text, string fileName)
        : this(new LicenseText(text), fileName)
    {
    }

    internal LicenseFile(DiskLicenseFile file)
        : this(file, file.GetFileInfo().Name)
    {
    }

    internal LicenseFile(LicenseText contents, string fileName)
    {
        if (contents == null)
        {
            throw new ArgumentNullException("contents");
        }

        this.contents = contents;
        this.fileName = fileName;
        // With null identifiers no device values are compared, so this status never contains
        // WrongDevice.
        installationStatus = ComputeStatus(null);
    }

    public string FileName
    {
        get { return fileName; }
    }

    public DeviceLicenseInstallationStatus InstallationStatus
    {
        get { return installationStatus; }
    }

    internal LicenseText Contents
    {
        get { return contents; }
    }

    internal DeviceLicenseInstallationStatus ComputeStatus(DeviceIdentifiers deviceIdentifiers)
    {
        // An empty license yields exactly NoFeatures, because the loop below then adds nothing.
        DeviceLicenseInstallationStatus status = contents.GetFeatures().Count != 0
            ? DeviceLicenseInstallationStatus.Ok
            : DeviceLicenseInstallationStatus.NoFeatures;

        // Shared across all features, so a value bound by one feature is compared with the same
        // key in later features.
        StringDictionary licenseDeviceIdentifiers = new StringDictionary();
        foreach (LicenseFeature feature in contents.GetFeatures())
        {
            status |= ValidateFeature(feature, licenseDeviceIdentifiers, deviceIdentifiers);
        }

        return status;
    }

    internal static DeviceLicenseInstallationStatus ValidateFeature(LicenseFeature featureDefinition, StringDictionary licenseDeviceIdentifiers, DeviceIdentifiers deviceIdentifiers)
    {
        if (featureDefinition == null)
        {
            throw new ArgumentNullException("featureDefinition");
        }
        if (licenseDeviceIdentifiers == null)
        {
            throw new ArgumentNullException("licenseDeviceIdentifiers");
        }

        // A missing or whitespace SIGN attribute sets NotSigned, and every return below keeps that
        // bit.
        DeviceLicenseInstallationStatus status = string.IsNullOrWhiteSpace(featureDefinition.GetAttribute("SIGN"))
            ? DeviceLicenseInstallationStatus.NotSigned
            : DeviceLicenseInstallationStatus.Ok;

        if (!DeviceBinding.IsDeviceBound(featureDefinition))
        {
            return status | DeviceLicenseInstallationStatus.NotDeviceFeature;
        }
        if (DeviceBinding.IsMalformed(featureDefinition))
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

        StringDictionary binding = DeviceBinding.GetBinding(featureDefinition);
        // Only "0" in the DI entry is supported; any other value, including a missing entry
        // (null), gives UnsupportedFormat.
        if (binding["DI"] != "0")
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

        string kinds = binding["DV"];
        if (string.IsNullOrWhiteSpace(kinds))
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

        // Each character of DV names one bound value stored under "D" plus that character; for
        // example, DV "MS" checks DM against the model number and DS against the serial number.
        for (int index = 0; index < kinds.Length; index++)
        {
            char kind = kinds[index];
            string key = "D" + kind;
            string licensedValue = binding[key];

            if (deviceIdentifiers != null)
            {
                string actualValue;
                switch (kind)
                {
                    case 'H':
                        actualValue = Convert.ToString(deviceIdentifiers.HardwareIdentifier);
                        break;
                    case 'M':
                        actualValue = deviceIdentifiers.AssetIdentifier.ModelNumber;
                        break;
                    case 'S':
                        actualValue = deviceIdentifiers.AssetIdentifier.SerialNumber;
                        break;
                    default:
                        // An unknown kind fails only when identifiers are given; with null
                        // identifiers it is simply recorded below.
                        return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
                }

                if (licensedValue != actualValue)
                {
                    status |= DeviceLicenseInstallationStatus.WrongDevice;
                }
            }

            // StringDictionary returns null for a missing key, so the first feature records the
            // value, and a later feature with a different value adds MultipleDevices.
            string previousValue = licenseDeviceIdentifiers[key];
            if (previousValue == null)
            {
                licenseDeviceIdentifiers[key] = licensedValue;
            }
            else if (previousValue != licensedValue)
            {
                status |= DeviceLicenseInstallationStatus.MultipleDevices;
            }
        }

        return status;
    }

    public DeviceLicenseInstallationStatus GetStatusFor(DeviceClient client)
    {
        // Device-independent problems already decide the result, so device identifiers are
        // consulted only when the license passed those checks.
        if (installationStatus != DeviceLicenseInstallationStatus.Ok)
        {
            return installationStatus;
        }

        // If GetLastIdentifiers returns null, no device comparison takes place.
        return ComputeStatus(client.backend.GetLastIdentifiers());
    }
}
