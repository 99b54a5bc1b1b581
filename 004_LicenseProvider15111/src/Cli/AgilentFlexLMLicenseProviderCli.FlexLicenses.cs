using System.Collections.Generic;

namespace Keysight.Ccl.Licensing
{
    public partial class AgilentFlexLMLicenseProviderCli
    {
        /// <summary>Lists the licences of the given kind that FlexLM knows of, each converted from its licence line.</summary>
        private IReadOnlyCollection<AgilentLicense> GetFlexLicenses(LicenseListKind kind)
        {
            var licenses = new List<AgilentLicense>();
            using (var job = new FlexJob(LicensePath))
            {
                foreach (LICENSE_INFO_PTR license in FLEXLM.lc_license_list(job.jobHandle))
                {
                    // All is zero and cannot be tested as a bit, so it is handled first; otherwise
                    // a licence is kept when its status shares any bit with the kind.
                    if (kind == LicenseListKind.All || (license.status & (int)kind) != 0)
                    {
                        // Every licence is converted with legacyOnly false and no forced error
                        // message.
                        licenses.Add(DerivedConvertFlexLicenseToAgilentLicense(formatLicenseLine(license), false, null));
                    }
                }
            }
            return licenses;
        }
    }
}
