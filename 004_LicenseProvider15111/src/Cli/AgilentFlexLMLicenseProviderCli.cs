using System.IO;
using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using Keysight.Ccl.Licensing.Api.Full;
using Keysight.Ccl.Licensing;

namespace Keysight.Ccl.Licensing
{
    /// <summary>
    /// Provides a LicenseProvider class for obtaining and validating FlexLM licenses.
    /// </summary>
    public abstract partial class AgilentFlexLMLicenseProviderCli : LicenseProvider, IDisposable
    {
        /// <summary>Internal constructor for use by subclasses.</summary>
        /// <param name="deviceLicensesSearchPath">The Device License SearchPath from LicenseProvider15.11.1.0</param>
        internal AgilentFlexLMLicenseProviderCli(string deviceLicensesSearchPath)
        {
            // Kept as given; this constructor runs no signature checks.
            this.deviceLicensesSearchPath = deviceLicensesSearchPath;
        }

        /// <summary>Clean up managed resources.</summary>
        private void CleanUpManagedResources()
        {
        }

        /// <summary>
        /// Verifies this assembly, then the caller, then primes the host cache. GetCallingAssembly
        /// names the assembly of the method that called Init, so moving this call into a helper
        /// would change which assembly is checked.
        /// </summary>
        internal virtual void Init()
        {
            // make sure this assembly has not been tampered with.
            AssemblySignatureVerifier.VerifyAssemblySignature(GetType().Assembly, AssemblySignatureVerifier.VerificationOptions.Primary);

            // make sure the calling assembly has not been tampered with.
            AssemblySignatureVerifier.VerifyAssemblySignature(Assembly.GetCallingAssembly(), AssemblySignatureVerifier.VerificationOptions.Caller);

            // The host lookup verifies the assemblies again when it refreshes the cache.
            GetHost();
        }

        internal static string GetHost()
        {
            // The cache is refreshed when empty or when its five minutes have run out; each
            // refresh verifies both assemblies again.
            if (string.IsNullOrEmpty(hostCache) || (DateTime.Now >= timeToRecheckHost))
            {
                AssemblySignatureVerifier.VerifyAssemblySignature(typeof(AgilentFlexLMLicenseProviderCli).Assembly, AssemblySignatureVerifier.VerificationOptions.Primary);
                // Here the caller is whoever called GetHost, not the caller of Init.
                AssemblySignatureVerifier.VerifyAssemblySignature(Assembly.GetCallingAssembly(), AssemblySignatureVerifier.VerificationOptions.Caller);
                hostCache = Keysight.Ccl.Licensing.Api.Full.CoreUtils.GetHost();

                TimeSpan cacheLength = TimeSpan.FromMinutes(5);
                // A host read at 10:00 is reused until 10:05 by local clock time.
                timeToRecheckHost = DateTime.Now + cacheLength;
            }

            return hostCache;
        }

        /// <summary>
        /// Gets an ObjectCreationLicense object that licenses the object for design time use.
        /// </summary>
        /// <param name="context">The current LicenseContext, containing licensing
        ///   information.</param>
        /// <param name="type">The type of object to license.</param>
        /// <param name="instance">The instance of the object to license.
        ///   This value is null if a license is requested for a type and not an instance.
        ///   It will always be null for managed COM server development.</param>
        /// <param name="allowExceptions">Specifies whether a <see cref="System.ComponentModel.LicenseException"/> should be thrown when
        ///   the object cannot be licensed.</param>
        /// <returns>
        /// An ObjectCreationLicense indicating whether or not your component can be created from this COM server,
        /// or null if no license could be produced.
        /// </returns>
        public override License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            // Both stay null when the type has no LicensedFeature attribute, and are passed on as
            // null.
            string feature = null; ;
            string version = null;
            bool doBypass = false;
            bool doNoEnforce = false;
            Keysight.Ccl.Licensing.Api.Full.LicensedFeatureAttribute.GetFeatureAndVersion(type, instance,
                ref feature,
                ref version,
                ref doBypass,
                ref doNoEnforce);

            return DerivedGetAgilentLicense(feature, version, type, instance);
        }

        /// <summary>
        /// Turns one FlexLM licence line into an AgilentLicense; called once per listed licence.
        /// </summary>
        protected abstract AgilentLicense DerivedConvertFlexLicenseToAgilentLicense(string text,bool legacyOnly, string forcedErrorMessage);

        /// <summary>
        /// Called with null type and instance by GetLicense2.
        /// </summary>
        protected abstract AgilentLicense DerivedGetAgilentLicense(string feature, string version, Type type, object instance);

        internal class FlexJob:IDisposable
        {
            /// <summary>
            /// Null after CleanUp; CleanUp checks it so the job is freed once.
            /// </summary>
            public unsafe lc_job_data_PTR jobHandle;

            public unsafe lc_handle_PTR attributeSet;

            /// <summary>Creates a FlexLM job that looks for licences in the given path.</summary>
            public unsafe FlexJob(string licensePath)
            {
                // Throws before the licence path is set when FlexLM cannot create a job.
                if (FLEXLM.lc_new_job(out jobHandle) != (int)FLEXLM.LicenseStatus.SUCCESS)
                {
                    ThrowFlexError("lc_new_job", null);
                }
                // FlexLM reads C strings, so both arrays end in a NUL; the arrays are pinned only
                // for this call, and a failure to set the path throws from the constructor.
                fixed (byte* name = System.Text.Encoding.ASCII.GetBytes("LM_A_LICENSE_DEFAULT\0"), path = System.Text.Encoding.UTF8.GetBytes(licensePath + "\0"))
                {
                    FlexSetAttr(FLEXLM.LM_A_LICENSE_DEFAULT, (sbyte*)name, (sbyte*)path, true);
                }
            }

            private void Free()
            {
                CleanUp();
            }

            public unsafe void ThrowFlexError(string operation, string arg)
            {
                string fullMessage;
                // "lc_checkout(feat)" for an argument, the bare operation name without one.
                string fullOperation = arg == null ? operation : operation + @"(" + arg + @")";

                // The text comes from lc_errstring for this job, so it must be read before the job
                // is freed.
                fullMessage = @"FlexNet error returned by " + fullOperation + ":" + Environment.NewLine + FLEXLM.fromNative(FLEXLM.lc_errstring(jobHandle));
                AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Info, "ThrowFlexError: + " + fullMessage);
                // The exception carries no type and no instance, only the message.
                throw new LicenseException(null, null, fullMessage);
            }

            #region IDisposable Members
            /// <summary>Free unmanaged resources.</summary>
            private unsafe void CleanUp()
            {
                AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Info, "TempFlexJob CleanUp() called.");

                // The handle is cleared after freeing so a second CleanUp does not free it again.
                lc_job_data_PTR flexlm_job_temp = jobHandle;
                if (flexlm_job_temp != null)
                {
                    FLEXLM.lc_job_data_free(flexlm_job_temp);
                    jobHandle = null;
                }

                FLEXLM.lc_handle_free(attributeSet);
                attributeSet = null;
            }
            #endregion
            #region IDisposable Members
            private unsafe int FlexSetAttr(int attr, sbyte* name, void* v, string valueAsString, bool throwOnFail)
            {
                // new string(sbyte*) reads up to a NUL, so name must be NUL-terminated; name only
                // feeds the log, and attr picks the attribute.
                string inv = "lc_set_attr(" + new string(name) + ", " + valueAsString + ")";
                AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Debug, "Calling {0}.", inv);

                int status = FLEXLM.lc_set_attr(jobHandle, attr, (sbyte*)v);
                if (status != (int)FLEXLM.LicenseStatus.SUCCESS)
                {
                    AgilentLicenseProvider.InstrumentationWrite(AgilentInstrumentationLevel.Error, "FAILED: {0} => {1}.", inv, status);

                    // Without throwOnFail the failing status is returned to the caller.
                    if (throwOnFail) ThrowFlexError(inv, default(string));
                }
                return status;
            }
            private unsafe int FlexSetAttr(int attr, sbyte* name, void* v, bool throwOnFail)
            {
                // The pointer itself is logged in hex, so the log shows an address such as 0x1A2B
                // rather than its contents.
                string s = string.Format(@"0x{0:X}", (ulong)v);
                return FlexSetAttr(attr, name, v, s, throwOnFail);
            }
            private unsafe int FlexSetAttr(int attr, sbyte* name, int v, bool throwOnFail)
            {
                string s = v.ToString();
                // The number itself is passed as the pointer value and logged as decimal.
                return FlexSetAttr(attr, name, (void*)v, s, throwOnFail);
            }
            private unsafe int FlexSetAttr(int attr, sbyte* name, sbyte* v, bool throwOnFail)
            {
                // The value is logged in quotes, so v must point to a NUL-terminated string.
                string s = string.Format(@"""{0}""", FLEXLM.fromNative(v));
                return FlexSetAttr(attr, name, (void*)v, s, throwOnFail);
            }
            protected virtual void Dispose2(bool disposing)
            {
                if (disposing)
                {
                    CleanUp();
                }
            }
            public void Dispose()
            {
                // Do not change this code. Put cleanup code in Dispose2(bool disposing) above.
                Dispose2(true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }
        #region IDisposable Members
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUpManagedResources();
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Directory holding the installed license files.
        /// </summary>
        internal static readonly string LicensePath = Keysight.Ccl.Licensing.Api.Full.AgilentLicenseProvider.LicensePath;
        /// <summary>
        /// Directory holding the remote license files.
        /// </summary>
        internal static readonly string RemoteLicensesPath = Path.Combine(Api.Full.AgilentLicenseProvider.LicensePath, @"Remote Licenses");
        /// <summary>
        /// Empty means the host has not been read yet.
        /// </summary>
        static string hostCache = @"";
        private static readonly object syncRoot = new object();
        /// <summary>
        /// The default time is the minimum date, so the first GetHost always refreshes.
        /// </summary>
        static DateTime timeToRecheckHost = new DateTime();

        internal IReadOnlyCollection<AgilentLicense> GetInstalledLicenses()
        {
            // Each call opens a new FlexJob and lists the licences again; nothing is cached.
            return GetFlexLicenses(LicenseListKind.Installed);
        }

        internal IReadOnlyCollection<AgilentLicense> GetPendingLicenses()
        {
            return GetFlexLicenses(LicenseListKind.Pending);
        }

        internal IReadOnlyCollection<AgilentLicense> GetServedLicenses()
        {
            return GetFlexLicenses(LicenseListKind.Served);
        }

        internal IReadOnlyCollection<AgilentLicense> GetActiveLicenses()
        {
            return GetFlexLicenses(LicenseListKind.Active);
        }

        internal IReadOnlyCollection<AgilentLicense> GetAllLicenses()
        {
            return GetFlexLicenses(LicenseListKind.All);
        }

        /// <summary>
        /// Gets a license for the given feature and version.
        /// </summary>
        /// <param name="feature">The feature string to lic for.</param>
        /// <param name="version">The version of the feature to lic for.</param>
        /// <returns>
        /// The license for the feature, or null if no license could be produced.
        /// </returns>
        internal AgilentLicense GetLicense2(string feature, string version)
        {
            // No type or instance is known here, so both are passed as null.
            return DerivedGetAgilentLicense(feature, version, null, null);
        }

        [Flags()]
        private enum LicenseListKind
        {
            /// <summary>
            /// Zero selects every licence rather than testing a bit.
            /// </summary>
            All = 0,
            Active = 0x01,
            Expired = 0x02,
            Pending = 0x04,
            /// <summary>
            /// These combine the three status bits: Installed takes all three, Served takes expired
            /// and active, and Running is active alone.
            /// </summary>
            Unknown = (Active | Pending),
            Installed = (Active | Expired | Pending),
            Running = (Active),
            Served = (Expired | Active),
         };
    }
}
