namespace ChangeLib
{
    /// <summary>
    /// Ordered from most to least severe. FATAL is 0, so it is the default.
    /// </summary>
    public enum LogLevel { FATAL, ERR, WARN, INFO, DEBUG }
}
