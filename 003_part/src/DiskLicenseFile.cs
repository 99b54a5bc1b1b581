using System.IO;

/// <summary>
/// A license file on disk; also writes the license request file.
/// </summary>
internal class DiskLicenseFile : LicenseText
{
    private readonly FileInfo file;

    /// <summary>Reads the license file; a missing file is an empty license when <paramref name="mayBeMissing"/> is set.</summary>
    internal DiskLicenseFile(string path, bool mayBeMissing)
        : base(mayBeMissing && !File.Exists(path) ? string.Empty : File.ReadAllText(path))
    {
        // The base constructor has already read the file, so a missing file that may not be
        // missing throws before this line runs.
        file = new FileInfo(path);
    }

    internal FileInfo GetFileInfo()
    {
        return file;
    }

    /// <summary>Writes an empty request file: there is no request.</summary>
    internal static void WriteEmptyRequest(string path)
    {
        // WriteAllText creates the file or overwrites an earlier request with nothing.
        File.WriteAllText(path, string.Empty);
    }

    /// <summary>Writes the license request to the request file.</summary>
    internal static void WriteRequest(string path, string text)
    {
        // Any earlier request file is overwritten.
        File.WriteAllText(path, text);
    }
}
