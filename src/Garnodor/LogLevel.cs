namespace Garnodor
{
    /// <summary>
    /// Ordered from most to least verbose: a level shows its own messages and all above it.
    /// </summary>
    public enum LogLevel
    {
        VERBOSE,
        DEBUG,
        WARNING,
        ERROR,
        EXCEPTION
    }
}
