/// <summary>
/// Shared strings: Empty starts as a zero-length string and Null starts as null.
/// </summary>
internal struct StringConstants
{
    public static string Empty = Values.Blank;
    public static string Null = null;

    public struct Values
    {
        public static readonly string Blank = "";
    }
}
