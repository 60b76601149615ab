namespace Base.Log.Middlewares
{
    public class NewLoggingCreationOptions
    {
        /// <summary>
        /// Stays 1000 whenever an options object is created without setting it.
        /// </summary>
        public int CpuMemoryMetricsReadInterval { get; set; } = 1000;
    }
}
