/*
 * Ranks log severity from Debug through Fatal; zero means undefined.
 */
namespace Base.Log.Enums
{
    public enum LogLevel : uint
    {
        Undefined = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
