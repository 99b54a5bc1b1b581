// 004: a component licensed through FlexLM asks LicenseManager for its licence.
using System;
using System.ComponentModel;
using Keysight.Ccl.Licensing;
using Keysight.Ccl.Licensing.Api.Full;

namespace Examples
{
    /// <summary>
    /// LicenseManager.Validate reads this attribute to find the provider that decides whether the
    /// type is licensed.
    /// </summary>
    [LicenseProvider(typeof(AgilentFlexLMLicenseProvider))]
    [LicensedFeature("N8844A_ANALYTICS", "1.0")]
    public class LicensedAnalysis
    {
    }

    public static class FlexLMExample
    {
        public static void Run()
        {
            try
            {
                // A null instance validates the type alone; Validate throws instead of returning
                // when no licence is granted.
                var license = LicenseManager.Validate(typeof(LicensedAnalysis), null);
                Console.WriteLine("licensed: " + license.LicenseKey);
            }
            catch (Exception e)
            {
                // The inner exception's type and message are shown when there is one, otherwise
                // the outer exception's.
                Console.WriteLine("refused: " + (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message);
            }
        }
    }
}
