using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// The KEY=value and KEY="value" attributes of a license line.
/// </summary>
internal class LicenseLine
{
    /// <summary>
    /// A quoted value is taken from group 3 without its quotes and may hold spaces; an unquoted one
    /// is group 2, up to the next whitespace.
    /// </summary>
    private static readonly Regex attribute = new Regex("([A-Za-z_][A-Za-z0-9_]*)=(\"([^\"]*)\"|\\S+)", RegexOptions.CultureInvariant);
    private readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    internal LicenseLine(string text)
    {
        foreach (Match match in attribute.Matches(text))
        {
            // Keys ignore case and a repeated key keeps its last value; NOTICE="a b" gives "a b".
            attributes[match.Groups[1].Value] = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[2].Value;
        }
    }

    /// <summary>The value of an attribute, or null when the line has none.</summary>
    internal string GetAttribute(string key)
    {
        string value;
        return attributes.TryGetValue(key, out value) ? value : null;
    }
}
