namespace Logger
{
    /// <summary>
    /// Kinds of log entries.
    /// </summary>
    public enum LogType
    {
        INFOR
    }
}
