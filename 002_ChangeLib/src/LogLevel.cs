namespace ChangeLib
{
    /// <summary>
    /// Ordered from most to least severe. Fatal is 0, so it is the default.
    /// </summary>
    public enum LogLevel { Fatal, Error, Warning, Info, Debug }
}
