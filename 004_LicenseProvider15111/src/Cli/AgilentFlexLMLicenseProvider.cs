using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Keysight.Ccl.Licensing
{
    /// <summary>
    /// The FlexLM licence provider that licensed components name in [LicenseProvider(typeof(AgilentFlexLMLicenseProvider))]
    /// beside [LicensedFeature(feature, version)]: it checks the feature out of FlexLM.
    /// </summary>
    public sealed class AgilentFlexLMLicenseProvider : AgilentFlexLMLicenseProviderCli
    {
        /// <summary>Creates the provider after verifying the signatures of this assembly and of its caller.</summary>
        public AgilentFlexLMLicenseProvider()
            : base(LicensePath)
        {
            // Only this constructor runs Init; the internal one skips the signature checks.
            Init();
        }

        internal AgilentFlexLMLicenseProvider(string deviceLicensesSearchPath)
            : base(deviceLicensesSearchPath)
        {
        }

        protected override AgilentLicense DerivedConvertFlexLicenseToAgilentLicense(string text, bool legacyOnly, string forcedErrorMessage)
        {
            // legacyOnly and forcedErrorMessage have no effect here; the whole licence line
            // becomes the licence.
            return new AgilentLicense(text);
        }

        protected override AgilentLicense DerivedGetAgilentLicense(string feature, string version, Type type, object instance)
        {
            using (new ScopeTracer("checkout of {0} {1}", feature, version))
            using (var job = new FlexJob(LicensePath))
            {
                // A failed checkout throws a LicenseException, so a null result below only means
                // no matching active licence was found.
                if (FLEXLM.lc_checkout(job.jobHandle, feature, version) != (int)FLEXLM.LicenseStatus.SUCCESS)
                {
                    job.ThrowFlexError("lc_checkout", feature);
                }
                // The licence granted is the active one whose FEATURE or INCREMENT line names the feature.
                var line = new Regex("^(FEATURE|INCREMENT|UPGRADE) " + Regex.Escape(feature) + " ", RegexOptions.Multiline);
                // The feature is escaped so its dots match literally, and one space must follow
                // keyword and name; an UPGRADE line matches too.
                return GetActiveLicenses().FirstOrDefault(license => line.IsMatch(license.Text));
            }
        }
    }
}
