using System;
using System.Collections.Specialized;
using Keysight.Ccl.Licensing.Api.Device;

internal sealed class LicenseFile
{
    private bt contents;
    private string fileName;
    private DeviceLicenseInstallationStatus installationStatus;

    public LicenseFile(string text, string fileName)
        : this(new bt(text), fileName)
    {
    }

    internal LicenseFile(bs file)
        : this(file, file.a().Name)
    {
    }

    internal LicenseFile(bt contents, string fileName)
    {
        if (contents == null)
        {
            throw new ArgumentNullException("contents");
        }

        this.contents = contents;
        this.fileName = fileName;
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

    internal bt Contents
    {
        get { return contents; }
    }

    internal DeviceLicenseInstallationStatus ComputeStatus(DeviceIdentifiers deviceIdentifiers)
    {
        DeviceLicenseInstallationStatus status = contents.d().Count != 0
            ? DeviceLicenseInstallationStatus.Ok
            : DeviceLicenseInstallationStatus.NoFeatures;

        StringDictionary licenseDeviceIdentifiers = new StringDictionary();
        foreach (bq feature in contents.d())
        {
            status |= ValidateFeature(feature, licenseDeviceIdentifiers, deviceIdentifiers);
        }

        return status;
    }

    internal static DeviceLicenseInstallationStatus ValidateFeature(bq featureDefinition, StringDictionary licenseDeviceIdentifiers, DeviceIdentifiers deviceIdentifiers)
    {
        if (featureDefinition == null)
        {
            throw new ArgumentNullException("featureDefinition");
        }
        if (licenseDeviceIdentifiers == null)
        {
            throw new ArgumentNullException("licenseDeviceIdentifiers");
        }

        DeviceLicenseInstallationStatus status = string.IsNullOrWhiteSpace(((bv)featureDefinition).b("SIGN"))
            ? DeviceLicenseInstallationStatus.NotSigned
            : DeviceLicenseInstallationStatus.Ok;

        if (!bx.b(featureDefinition))
        {
            return status | DeviceLicenseInstallationStatus.NotDeviceFeature;
        }
        if (bx.c(featureDefinition))
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

        StringDictionary binding = bx.a(featureDefinition);
        if (binding["DI"] != "0")
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

        string kinds = binding["DV"];
        if (string.IsNullOrWhiteSpace(kinds))
        {
            return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
        }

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
                        return status | DeviceLicenseInstallationStatus.UnsupportedFormat;
                }

                if (licensedValue != actualValue)
                {
                    status |= DeviceLicenseInstallationStatus.WrongDevice;
                }
            }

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
        if (installationStatus != DeviceLicenseInstallationStatus.Ok)
        {
            return installationStatus;
        }

        return ComputeStatus(client.backend.f());
    }
}
