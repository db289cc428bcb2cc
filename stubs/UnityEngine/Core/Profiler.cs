// Stands in for the Unity engine: the Profiler's memory figures, taken from the .NET runtime.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static uint GetMonoHeapSize() { return (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue); }

        public static uint GetMonoUsedSize() { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }

        // No native memory is held by objects here.
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }
}

namespace UnityEngine
{
    public static class Profiler
    {
        public static uint GetMonoHeapSize() { return Profiling.Profiler.GetMonoHeapSize(); }

        public static uint GetMonoUsedSize() { return Profiling.Profiler.GetMonoUsedSize(); }

        public static int GetRuntimeMemorySize(Object o) { return Profiling.Profiler.GetRuntimeMemorySize(o); }
    }
}
