using System;

namespace Keysight.Ccl.Licensing.Api.Full
{
    /// <summary>
    /// Names the licensed feature, and its version, that a type needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class LicensedFeatureAttribute : Attribute
    {
        public LicensedFeatureAttribute(string feature, string version)
        {
            Feature = feature;
            Version = version;
        }

        public string Feature { get; }

        public string Version { get; }

        /// <summary>
        /// Reads the feature and version of a licensed type (or of the instance's type); leaves them as they are
        /// when the type has no LicensedFeature attribute.
        /// </summary>
        public static void GetFeatureAndVersion(Type type, object instance, ref string feature, ref string version, ref bool doBypass, ref bool doNoEnforce)
        {
            // The type is used when given and the instance only when the type is null; the
            // attribute is also found on a base class.
            var attribute = (LicensedFeatureAttribute)GetCustomAttribute(type ?? instance.GetType(), typeof(LicensedFeatureAttribute));
            if (attribute != null)
            {
                feature = attribute.Feature;
                version = attribute.Version;
            }
        }
    }
}
