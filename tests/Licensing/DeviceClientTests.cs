using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using DeviceStandIn;
using Keysight.Ccl.Licensing.Api.Device;
using Xunit;

namespace Tests.Licensing
{
    public class DeviceClientTests
    {
        private readonly StandInInstrument _instrument = new StandInInstrument("N9010B", "MY56070001", 24301);

        /// <summary>
        /// Builds one license line, with a backslash continuation before HOSTID and a trailing
        /// newline. Setting signed to false omits SIGN, which the status test reads as NotSigned.
        /// Direct installs on the instrument trim the newline.
        /// </summary>
        private static string Feature(string name = "N9010B-B25", string version = "1.0", string hostId = "DI=0 DV=MS DM=N9010B DS=MY56070001",
            string expiry = "permanent", bool signed = true)
        {
            return $"FEATURE {name} keysight {version} {expiry} uncounted \\\n\tHOSTID=\"{hostId}\"" + (signed ? " SIGN=\"0A1B 2C3D\"" : "") + "\n";
        }

        [Fact]
        public void InstallPutsTheBoundFeaturesOnTheDeviceAndRefusesOthersWithTheirStatus()
        {
            using var client = new DeviceClient(_instrument, "");
            client.Install(Feature() + Feature("N9010B-B40", "2.0", "DI=0 DV=HMS DH=24301 DM=N9010B DS=MY56070001"), "bench.lic");

            Assert.Equal(new[] { "N9010B-B25", "N9010B-B40" }, _instrument.GetInstalledFeatures().Select(f => f.Split(' ')[1]));
            // This feature is bound to another serial, so the exception names the file and the
            // WrongDevice status. The two features already installed stay.
            var refused = Assert.Throws<InvalidOperationException>(() => client.Install(Feature("N9010B-B99", hostId: "DI=0 DV=S DS=MY00000000"), "other.lic"));
            Assert.Contains("other.lic", refused.Message);
            Assert.Contains("WrongDevice", refused.Message);
            Assert.Equal(2, _instrument.GetInstalledFeatures().Count);
        }

        [Fact]
        public void InstallOnSeveralDevicesInstallsOnNoneWhenOneRefuses()
        {
            var twin = new StandInInstrument("N9010B", "MY56070002", 24302);
            using var first = new DeviceClient(_instrument, "");
            using var second = new DeviceClient(twin, "");
            var modelWide = new LicenseFile(Feature(hostId: "DI=0 DV=M DM=N9010B"), "model.lic");
            var serialBound = new LicenseFile(Feature("N9010B-B40", hostId: "DI=0 DV=S DS=MY56070001"), "serial.lic");

            // The model-wide binding fits both devices. The serial-bound file fits only the first,
            // yet after the throw neither device has it, so each keeps just one feature.
            DeviceClient.Install(new[] { first, second }, modelWide);
            Assert.Throws<InvalidOperationException>(() => DeviceClient.Install(new[] { first, second }, serialBound));

            Assert.Single(_instrument.GetInstalledFeatures());
            Assert.Single(twin.GetInstalledFeatures());
        }

        [Fact]
        public void RemoveFeatureRemovesTheVersionsBelowTheOneToKeep()
        {
            using var client = new DeviceClient(_instrument, "");
            client.Install(Feature(version: "1.0") + Feature(version: "2.0") + Feature("N9010B-B40"), "bench.lic");

            // Only versions below the one to keep are removed: 1.0 goes, 2.0 stays, and a repeat
            // call removes nothing. Passing null later removes every version.
            Assert.Equal("Removed N9010B-B25 version 1.0.", client.RemoveFeature("N9010B-B25", "2.0"));
            Assert.Equal("No installed version of N9010B-B25 was removed.", client.RemoveFeature("N9010B-B25", "2.0"));
            Assert.Equal(new[] { "N9010B-B25 2.0", "N9010B-B40 1.0" }, client.GetValidFeatures(null));
            client.RemoveFeature("N9010B-B25", null);
            Assert.Equal(new[] { "N9010B-B40 1.0" }, client.GetValidFeatures(null));
        }

        [Fact]
        public void ValidFeaturesAreSignedBoundToThisDeviceUnexpiredAndRecentEnough()
        {
            using var client = new DeviceClient(_instrument, "");
            // Features installed straight on the instrument skip the client's checks. The expired,
            // unsigned and foreign-bound ones are therefore present, and GetValidFeatures must
            // filter them out. C, with a future expiry, counts as valid.
            client.Install(Feature("A", "1.0") + Feature("B", "3.0") + Feature("C", expiry: "31-dec-2099"), "bench.lic");
            _instrument.InstallFeature(Feature("Expired", expiry: "1-jan-2020").TrimEnd());
            _instrument.InstallFeature(Feature("Unsigned", signed: false).TrimEnd());
            _instrument.InstallFeature(Feature("Elsewhere", hostId: "DI=0 DV=S DS=MY00000000").TrimEnd());

            Assert.Equal(new[] { "A 1.0", "B 3.0", "C 1.0" }, client.GetValidFeatures(null));
            // With a minimum of 2.5 only B at 3.0 passes, since the 1.0 features fall below it.
            Assert.Equal(new[] { "B 3.0" }, client.GetValidFeatures("2.5"));
        }

        [Fact]
        public void StaticValidFeaturesRefusesAnUnsignedCaller()
        {
            // The static overload checks its caller's signature and refuses the unsigned test
            // assembly.
            var error = Assert.Throws<SecurityException>(() => DeviceClient.GetValidFeatures(_instrument, ""));
            Assert.Contains("Tests does not appear to be signed", error.Message);
        }

        [Fact]
        public void LicenseFileStatusFollowsItsFeaturesAndBindings()
        {
            DeviceLicenseInstallationStatus Status(string text) => new LicenseFile(text, "x.lic").InstallationStatus;

            Assert.Equal(DeviceLicenseInstallationStatus.Ok, Status(Feature()));
            Assert.Equal(DeviceLicenseInstallationStatus.NotSigned, Status(Feature(signed: false)));
            Assert.Equal(DeviceLicenseInstallationStatus.NotDeviceFeature, Status("INCREMENT Any keysight 1.0 permanent uncounted SIGN=\"00\""));
            // DI other than 0, an empty DV, or a repeated DS each make the binding unreadable.
            Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, Status(Feature(hostId: "DI=1 DV=S DS=MY56070001")));
            Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, Status(Feature(hostId: "DI=0 DV= DS=MY56070001")));
            Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, Status(Feature(hostId: "DI=0 DV=S DS=A DS=B")));
            // Comment and SERVER lines alone leave no features.
            Assert.Equal(DeviceLicenseInstallationStatus.NoFeatures, Status("# nothing but a comment\nSERVER this_host ANY\n"));
            Assert.Equal(DeviceLicenseInstallationStatus.MultipleDevices, Status(Feature() + Feature("B", hostId: "DI=0 DV=S DS=MY56070002")));

            using var client = new DeviceClient(_instrument, "");
            // GetStatusFor compares the binding with the client's device. Another model gives
            // WrongDevice, an unknown DV kind gives UnsupportedFormat, and a DH equal to the
            // instrument's third constructor argument matches.
            Assert.Equal(DeviceLicenseInstallationStatus.WrongDevice, new LicenseFile(Feature(hostId: "DI=0 DV=M DM=N9020B"), "x.lic").GetStatusFor(client));
            Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, new LicenseFile(Feature(hostId: "DI=0 DV=X DX=1"), "x.lic").GetStatusFor(client));
            Assert.Equal(DeviceLicenseInstallationStatus.Ok, new LicenseFile(Feature(hostId: "DI=0 DV=H DH=24301"), "x.lic").GetStatusFor(client));
        }

        private sealed class ForgingDevice : IDeviceHandle
        {
            private readonly StandInInstrument _real = new StandInInstrument("N9010B", "MY56070001", 1);
            private readonly bool _replay;
            private DeviceIdentifiers _signedBefore;

            public ForgingDevice(bool replay = false)
            {
                _replay = replay;
            }

            public DeviceIdentifiers GetIdentifiers(byte[] nonce)
            {
                if (_replay)
                {
                    return _signedBefore ??= _real.GetIdentifiers(nonce);
                }
                var identifiers = _real.GetIdentifiers(nonce);
                identifiers.AssetIdentifier.SerialNumber = "MY99999999";
                return identifiers;
            }

            public DeviceCapabilities GetCapabilities() => _real.GetCapabilities();

            public IReadOnlyCollection<string> GetInstalledFeatures() => _real.GetInstalledFeatures();

            public void InstallFeature(string featureText) => _real.InstallFeature(featureText);

            public void RemoveFeature(string featureText) => _real.RemoveFeature(featureText);
        }

        [Fact]
        public void ADeviceWhoseIdentifiersDoNotVerifyIsRefused()
        {
            var error = Assert.Throws<SecurityException>(() => new DeviceClient(new ForgingDevice(), ""));
            Assert.Contains("does not verify", error.Message);

            var replaying = new ForgingDevice(replay: true);
            // The first client verifies and is disposed. The second receives the stored
            // identifiers made for the earlier nonce and is refused.
            new DeviceClient(replaying, "").Dispose();
            var replayed = Assert.Throws<SecurityException>(() => new DeviceClient(replaying, ""));
            Assert.Contains("does not verify", replayed.Message);
        }
    }
}
