using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Keysight.Ccl.Licensing.Api.Device;

/// <summary>
/// The backend of a device client: talks to the device through its handle.
/// </summary>
internal class DeviceBackend
{
    private readonly IDeviceHandle handle;
    private DeviceIdentifiers identifiers;
    private DeviceCapabilities capabilities;

    internal DeviceBackend(IDeviceHandle handle)
    {
        this.handle = handle;
    }

    internal IDeviceHandle GetHandle()
    {
        return handle;
    }

    /// <summary>The identifiers last read from the device, or null.</summary>
    internal DeviceIdentifiers GetLastIdentifiers()
    {
        return identifiers;
    }

    /// <summary>Reads the identifiers from the device, signed with the nonce when one is given.</summary>
    internal DeviceIdentifiers ReadIdentifiers(byte[] nonce)
    {
        // Replaces the cached identifiers only if GetIdentifiers returns; if it throws, the
        // previous value stays.
        identifiers = handle.GetIdentifiers(nonce);
        return identifiers;
    }

    internal DeviceCapabilities GetCapabilities()
    {
        // Read from the device once per backend and then cached; a null result is requested again
        // on the next call.
        return capabilities ?? (capabilities = handle.GetCapabilities());
    }

    /// <summary>Whether a license request can be made: the device's identifiers are known.</summary>
    internal bool CanRequestLicense()
    {
        // True only after ReadIdentifiers has stored a non-null result.
        return identifiers != null;
    }

    /// <summary>The license request: the binding a license for this device carries.</summary>
    internal string GetLicenseRequest()
    {
        // Needs identifiers to be set, so check CanRequestLicense first. For example, hardware id
        // H1, model M and serial S give HOSTID="DI=0 DV=HMS DH=H1 DM=M DS=S".
        return string.Format("HOSTID=\"DI=0 DV=HMS DH={0} DM={1} DS={2}\"",
            identifiers.HardwareIdentifier, identifiers.AssetIdentifier.ModelNumber, identifiers.AssetIdentifier.SerialNumber);
    }

    private IEnumerable<LicenseFeature> InstalledFeatures()
    {
        // One installed text can hold several features, so the results are flattened into a single
        // sequence.
        return handle.GetInstalledFeatures().SelectMany(text => new LicenseText(text).GetFeatures());
    }

    /// <summary>
    /// The installed features that are valid on this device ("name version"): signed, bound to it, not expired,
    /// and at least the given version.
    /// </summary>
    internal IReadOnlyCollection<string> GetValidFeatures(string version)
    {
        // The attribute dictionary passed is empty. Expiry is checked against today's local date,
        // and a null version keeps every version.
        return InstalledFeatures()
            .Where(f => LicenseFile.ValidateFeature(f, new System.Collections.Specialized.StringDictionary(), identifiers) == DeviceLicenseInstallationStatus.Ok)
            .Where(f => !f.IsExpired(DateTime.Today) && (version == null || f.VersionAsDouble >= LicenseFeature.ParseVersion(version)))
            .Select(f => f.Name + " " + f.Version)
            .ToList();
    }

    /// <summary>Installs each feature of the license on the device.</summary>
    internal void Install(LicenseText license)
    {
        foreach (LicenseFeature feature in license.GetFeatures())
        {
            handle.InstallFeature(feature.Text);
        }
    }

    /// <summary>Removes the versions of the feature below the minimum version to keep (all of them without one).</summary>
    internal string RemoveFeature(string feature, string minimumVersionToKeep)
    {
        // The list is built before any removal, so the device is not queried while it changes. An
        // empty or null minimum removes every version; versions are compared as doubles.
        List<LicenseFeature> removed = InstalledFeatures()
            .Where(f => f.Name == feature && (string.IsNullOrEmpty(minimumVersionToKeep) || f.VersionAsDouble < LicenseFeature.ParseVersion(minimumVersionToKeep)))
            .ToList();
        foreach (LicenseFeature f in removed)
        {
            handle.RemoveFeature(f.Text);
        }
        return removed.Count == 0
            ? string.Format("No installed version of {0} was removed.", feature)
            : string.Format("Removed {0} version {1}.", feature, string.Join(", ", removed.Select(f => f.Version)));
    }

    /// <summary>The device transports found among the loaded assemblies; the path of each assembly that provides one is reported.</summary>
    internal static ICollection<IDeviceIO> FindDeviceIO(Action<string> loadBackOutPath)
    {
        List<IDeviceIO> result = new List<IDeviceIO>();
        // Dynamic assemblies are skipped because they have no file location to report.
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic))
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // An assembly that loads only partly still provides the types that did load.
                types = e.Types.Where(t => t != null).ToArray();
            }
            // Only concrete types with a public parameterless constructor qualify, since
            // Activator.CreateInstance needs one; interfaces count as abstract.
            List<Type> transports = types.Where(t => typeof(IDeviceIO).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            if (transports.Count > 0)
            {
                // Reported once per assembly and before any instance is created; a constructor
                // that throws ends the whole search.
                loadBackOutPath?.Invoke(assembly.Location);
                result.AddRange(transports.Select(t => (IDeviceIO)Activator.CreateInstance(t)));
            }
        }
        return result;
    }
}
