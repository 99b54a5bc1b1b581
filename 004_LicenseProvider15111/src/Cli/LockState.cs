/// <summary>
/// The status texts of a MonitorLock.
/// </summary>
internal struct LockState
{
    public static readonly string Locked = "";
    /// <summary>
    /// string.IsNullOrEmpty cannot tell the two states apart, so compare with null.
    /// </summary>
    public static readonly string Unlocked = null;
}
