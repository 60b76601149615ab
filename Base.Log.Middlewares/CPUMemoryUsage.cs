using System;

namespace Base.Log.Middlewares;

/// <summary>
/// Value type holding one sample of CPU and memory figures; IsDataAvailable tells a real sample
/// from the zeroed Null value.
/// </summary>
public struct CPUMemoryUsage
{
    /// <summary> CPU usage. </summary>
    internal float Cpu { get; set; }
    /// <summary> Memory usage. </summary>
    internal float Memory { get; set; }
    /// <summary> Virtual memory usage. </summary>
    internal float VirtualMemory { get; set; }
    /// <summary> Whether any of the data is available. </summary>
    internal bool IsDataAvailable { get; set; }
    public CPUMemoryUsage(float cpu, float memory, float virtualMemory, bool isDataAvailable)
    {
        Cpu = cpu;
        Memory = memory;
        VirtualMemory = virtualMemory;
        IsDataAvailable = isDataAvailable;
    }
    public override string ToString()
    {
        return $"CPUMemoryUsage [cpu: {Cpu}, mem: {Memory}, vmem: {VirtualMemory}, is metrics available: {IsDataAvailable}]";
    }
    /// <summary>
    /// Shared "no data" value: all figures 0 and IsDataAvailable false.
    /// </summary>
    internal static readonly CPUMemoryUsage Null = new CPUMemoryUsage(0, 0, 0, false);
}
