namespace Base.Log
{
    /// <summary>
    /// Base of the per-request logging information; nothing is read through it directly.
    /// </summary>
    public interface ILoggingCommonProperties
    {
    }
}
