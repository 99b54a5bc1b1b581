using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

/// <summary>
/// The device binding of a feature: its HOSTID="DI=0 DV=&lt;kinds&gt; D&lt;kind&gt;=&lt;value&gt; ..." attribute.
/// </summary>
internal static class DeviceBinding
{
    private static IEnumerable<string> Tokens(LicenseFeature feature)
    {
        string hostId = feature.GetAttribute("HOSTID");
        // A null separator splits on any whitespace. A feature without HOSTID has no tokens, so it
        // is unbound and not malformed.
        return hostId == null ? Enumerable.Empty<string>() : hostId.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Whether the feature is bound to a device.</summary>
    internal static bool IsDeviceBound(LicenseFeature feature)
    {
        // The DI= prefix is matched without regard to case.
        return Tokens(feature).Any(t => t.StartsWith("DI=", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Whether the binding is malformed: a part that is not KEY=value, or a key given twice.</summary>
    internal static bool IsMalformed(LicenseFeature feature)
    {
        List<string> tokens = Tokens(feature).ToList();
        // The first test makes IndexOf('=') positive before Substring runs in the second. Keys
        // compare without case, so "DM=a dm=b" counts as a duplicate.
        return tokens.Any(t => t.IndexOf('=') <= 0)
            || tokens.Select(t => t.Substring(0, t.IndexOf('=')).ToUpperInvariant()).Distinct().Count() != tokens.Count;
    }

    /// <summary>The binding's keys and values.</summary>
    internal static StringDictionary GetBinding(LicenseFeature feature)
    {
        StringDictionary binding = new StringDictionary();
        foreach (string token in Tokens(feature))
        {
            int index = token.IndexOf('=');
            // Every token must contain '='; check IsMalformed first, because IndexOf returns -1
            // otherwise and Substring throws. StringDictionary ignores key case, and a later key
            // overwrites an earlier one.
            binding[token.Substring(0, index)] = token.Substring(index + 1);
        }
        return binding;
    }
}
