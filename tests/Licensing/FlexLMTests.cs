/*
 * Tests the license provider assembly loaded through the LicenseProvider extern alias, so its
 * types carry that alias prefix. The nested component classes supply the attributes that
 * LicenseManager and GetFeatureAndVersion read. Because the test assembly is unsigned, the
 * provider's signature checks refuse it, and the checkout test constructs the provider directly to
 * reach the refusal behind them. Further tests cover MonitorLock timeouts and the module-load
 * exception text.
 */
extern alias LicenseProvider;

using System;
using System.ComponentModel;
using System.Security;
using System.Threading;
using LicenseProvider::Keysight.Ccl.Licensing;
using LicenseProvider::Keysight.Ccl.Licensing.Api.Full;
using Xunit;

namespace Tests.Licensing
{
    public class FlexLMTests
    {
        /// <summary>
        /// Names the feature and version 2.1; UnlicensedComponent has no attribute, so its lookup
        /// comes back empty.
        /// </summary>
        [LicenseProvider(typeof(AgilentFlexLMLicenseProvider))]
        [LicensedFeature("N8844A_ANALYTICS", "2.1")]
        public class LicensedComponent
        {
        }

        public class UnlicensedComponent
        {
        }

        [Fact]
        public void LicenseManagerRefusesAComponentOfAnUnsignedProvider()
        {
            var error = Assert.ThrowsAny<Exception>(() => LicenseManager.Validate(typeof(LicensedComponent), null));
            // LicenseManager may wrap the SecurityException, so the inner exception is checked
            // when present.
            var security = Assert.IsType<SecurityException>(error.InnerException ?? error);
            Assert.Contains("LicenseProvider", security.Message);
        }

        [Fact]
        public void BehindTheSignatureCheckTheServerRefusesTheCheckoutAndListsNothing()
        {
            using var provider = new AgilentFlexLMLicenseProvider(AgilentLicenseProvider.LicensePath);

            // The message carries both the checkout call and the refused version. With nothing
            // granted, both listings are empty.
            var error = Assert.Throws<LicenseException>(() => provider.GetLicense(LicenseManager.CurrentContext, typeof(LicensedComponent), null, true));
            Assert.Contains("lc_checkout(N8844A_ANALYTICS)", error.Message);
            Assert.Contains("N8844A_ANALYTICS version 2.1 refused", error.Message);
            Assert.Empty(provider.GetInstalledLicenses());
            Assert.Empty(provider.GetAllLicenses());
        }

        [Fact]
        public void FeatureAndVersionComeFromTheAttributeWhenThereIsOne()
        {
            string feature = null, version = null;
            bool bypass = false, noEnforce = false;
            // An instance yields its type's attribute values with both flags false; a type without
            // the attribute leaves feature and version null.
            LicensedFeatureAttribute.GetFeatureAndVersion(null, new LicensedComponent(), ref feature, ref version, ref bypass, ref noEnforce);
            Assert.Equal(("N8844A_ANALYTICS", "2.1", false, false), (feature, version, bypass, noEnforce));

            feature = version = null;
            LicensedFeatureAttribute.GetFeatureAndVersion(typeof(UnlicensedComponent), null, ref feature, ref version, ref bypass, ref noEnforce);
            Assert.Equal((null, null), (feature, version));
        }

        [Fact]
        public void AnUnsignedAssemblyIsRefused()
        {
            var error = Assert.Throws<SecurityException>(() => LicenseProvider::AssemblySignatureVerifier.VerifyAssemblySignature(
                typeof(FlexLMTests).Assembly, LicenseProvider::AssemblySignatureVerifier.VerificationOptions.Caller));
            Assert.Contains("Tests does not appear to be signed", error.Message);
        }

        [Fact]
        public void MonitorLockWaitsForAnotherHolderAndTimesOut()
        {
            var target = new object();
            // Releasing a lock never acquired is allowed and leaves StatusText null; after a
            // successful Acquire it reads as empty.
            var contender = new LicenseProvider::MonitorLock(target);
            contender.Release();
            Assert.Null(contender.StatusText());

            using var locked = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            // The holder signals locked only once it holds the monitor, so the contender's 50 ms
            // attempts fail: TryAcquire returns false and Acquire throws. Setting release frees
            // the monitor.
            var holder = new Thread(() =>
            {
                using (new LicenseProvider::MonitorLock(target))
                {
                    locked.Set();
                    release.Wait();
                }
            });
            holder.Start();
            locked.Wait();
            Assert.False(contender.TryAcquire(50));
            Assert.ThrowsAny<Exception>(() => contender.Acquire(50));
            Assert.False(contender.HasLock());
            release.Set();
            holder.Join();

            contender.Acquire(TimeSpan.FromSeconds(5));
            Assert.Equal("", contender.StatusText());
            contender.Dispose();
            Assert.False(contender.HasLock());
        }

        [Fact]
        public void ModuleLoadHandlerExceptionShowsBothExceptions()
        {
            var error = new LicenseProvider::ModuleLoading.ModuleLoadExceptionHandlerException("module failed",
                new InvalidOperationException("primary cause"), new ArgumentException("nested cause"));
            var text = error.ToString();
            Assert.Contains("module failed", text);
            // The primary cause must precede the nested-exception marker, and the nested cause
            // must follow it.
            Assert.True(text.IndexOf("primary cause") < text.IndexOf("--- Start of nested exception ---"));
            Assert.True(text.IndexOf("nested cause") > text.IndexOf("--- Start of nested exception ---"));
        }
    }
}
