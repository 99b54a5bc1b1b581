using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// License text parsed into its FEATURE and INCREMENT lines; a line ending in '\' continues on the next.
/// </summary>
internal class LicenseText
{
    /// <summary>
    /// A backslash, optional spaces or tabs, then a newline is replaced by a space, joining the
    /// continued line.
    /// </summary>
    private static readonly Regex continuation = new Regex(@"\\[ \t]*\r?\n");
    private static readonly Regex featureLine = new Regex(@"^(FEATURE|INCREMENT)\s", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private readonly List<LicenseFeature> features = new List<LicenseFeature>();

    internal LicenseText(string text)
    {
        if (text == null)
        {
            throw new ArgumentNullException("text");
        }

        // Splitting only on '\n' leaves a trailing '\r', which Trim removes.
        foreach (string line in continuation.Replace(text, " ").Split('\n'))
        {
            string trimmed = line.Trim();
            // Only lines that start with FEATURE or INCREMENT, in any case, followed by whitespace
            // are kept; empty text gives no features.
            if (featureLine.IsMatch(trimmed))
            {
                features.Add(new LicenseFeature(trimmed));
            }
        }
    }

    /// <summary>The features of the license.</summary>
    internal IReadOnlyCollection<LicenseFeature> GetFeatures()
    {
        return features;
    }
}
