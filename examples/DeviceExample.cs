// 003: install a device-bound license on an instrument and manage its features.
using System;
using DeviceStandIn;
using Keysight.Ccl.Licensing.Api.Device;

namespace Examples
{
    public static class DeviceExample
    {
        private static string License(string feature, string version, string serial)
        {
            // Two lines in licence-file form: the backslash before the newline continues the
            // FEATURE line onto a tab-indented HOSTID line that carries the given serial.
            return $"FEATURE {feature} keysight {version} permanent uncounted \\\n" +
                   $"\tHOSTID=\"DI=0 DV=MS DM=N9010B DS={serial}\" SIGN=\"1A2B 3C4D 5E6F\"\n";
        }

        public static void Run()
        {
            // The model and serial given here are the ones the licence lines repeat, so the first
            // install matches this instrument.
            var instrument = new StandInInstrument("N9010B", "MY56070001", 0x5EED);
            using (var client = new DeviceClient(instrument, ""))
            {
                // Both features go into one licence file, concatenated line by line.
                client.Install(License("N9010B-B25", "1.0", "MY56070001") + License("N9010B-B40", "2.0", "MY56070001"), "N9010B.lic");
                // Tabs from the continuation lines are replaced so each feature prints on one
                // line.
                Console.WriteLine("installed: " + string.Join(" | ", client.Handle.GetInstalledFeatures()).Replace("\t", " "));
                // Asks for version 2.0 although B25 was licensed at 1.0; the result is printed,
                // not checked.
                Console.WriteLine("remove: " + client.RemoveFeature("N9010B-B25", "2.0"));
                Console.WriteLine("installed now: " + string.Join(" | ", client.Handle.GetInstalledFeatures()).Replace("\t", " "));
                try
                {
                    // This licence names a serial other than the instrument's; the refusal is
                    // expected as an InvalidOperationException.
                    client.Install(License("N9010B-B25", "1.0", "MY00000000"), "other.lic");
                }
                catch (InvalidOperationException e)
                {
                    Console.WriteLine("refused: " + e.Message);
                }
            }
            try
            {
                // Runs after the client is disposed, and its refusal is expected as a
                // SecurityException.
                DeviceClient.GetValidFeatures(instrument, "");
            }
            catch (System.Security.SecurityException e)
            {
                Console.WriteLine("refused: " + e.Message);
            }
        }
    }
}
