using Base.Log.Enums;

namespace Base.Log
{
    /// <summary>
    ///     Defines object behavior used to expose logging functionnalities
    /// </summary>
    public interface ILog<T> where T : class
    {
        /// <summary>
        /// Implemented per consuming class T, and data is optional.
        /// </summary>
        void Log(LogLevel level, string message, LogAdditionalData? data = null);
    }
}
