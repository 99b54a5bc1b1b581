using System;
using System.Globalization;

/// <summary>
/// A license feature: "FEATURE|INCREMENT name vendor version expiry count" followed by its attributes.
/// </summary>
internal class LicenseFeature : LicenseLine
{
    private readonly string[] fields;

    internal LicenseFeature(string line)
        : base(line)
    {
        Text = line;
        // Null separators split on any whitespace, and empty entries are dropped, so runs of
        // spaces count as one gap: index 0 is the keyword, 1 the name, 3 the version, 4 the
        // expiry.
        fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>The feature's license line, continuations joined.</summary>
    internal string Text { get; }

    internal string Name
    {
        get { return Field(1); }
    }

    internal string Version
    {
        get { return Field(3); }
    }

    internal double VersionAsDouble
    {
        get { return ParseVersion(Version); }
    }

    /// <summary>Whether the expiry date ("permanent" or d-mmm-yyyy) is before the given day; an unreadable date has expired.</summary>
    internal bool IsExpired(DateTime today)
    {
        DateTime expiry;
        string text = Field(4);
        if (string.Equals(text, "permanent", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        // The expiry parses to midnight, so a feature dated today is expired once today carries
        // any time of day.
        return !DateTime.TryParseExact(text, "d-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry) || expiry < today;
    }

    internal static double ParseVersion(string version)
    {
        double value;
        // An unreadable version reads as 0; "1.5" gives 1.5 and "abc" gives 0.
        return double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    private string Field(int index)
    {
        // A field past the end reads as empty, which IsExpired treats as an unreadable date, so as
        // expired.
        return index < fields.Length ? fields[index] : string.Empty;
    }
}
