/*
 * Enumerates log kinds as unsigned values, Event through Database, from zero.
 */
namespace Base.Log.Enums
{
    public enum LogType : uint
    {
        Event = 0,
        File = 1,
        Email = 2,
        Database = 3
    }
}
