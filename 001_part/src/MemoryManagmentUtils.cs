/*
 * Takes memory snapshots of the current process. MemInfo reads the working set and its peak from
 * System.Diagnostics and the Mono heap and used sizes from Unity's Profiler. It also keeps the
 * largest Mono heap seen across calls on this instance.
 */
using System;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Profiler = UnityEngine.Profiler;

public class MemoryManagmentUtils : MonoSingleton<MemoryManagmentUtils> {

    /// <summary>
    /// The debug panel's switch for the Android memory figures.
    /// </summary>
    public static bool ENABLE_ANDROID_MEMORY_STAT = false;

    /// <summary>
    /// ToString prints the fields in declaration order under short tags, so su is usedSysMemory and
    /// mu is monoUsed.
    /// </summary>
    public class Stat {
        public long usedSysMemory;
        public long freeSysMemory;
        public long peakSysMemory;
        public long totalSysMemory;
        public long monoHeap;
        public long monoHeapPeak;
        public long monoUsed;

        public override string ToString() {
            return String.Format("[MemoryStat] su: {0}, sf {1}, sp {2}, st {3}, m: {4}, mp {5}, mu: {6}",
                usedSysMemory, freeSysMemory, peakSysMemory, totalSysMemory,
                monoHeap, monoHeapPeak, monoUsed);
        }
    }

    private Process _currentProcess;

    private long _peakSys = 0;
    private long _peakMono = 0;
    private long _current_mem = 0;

    private void Awake() {
    }

    public Stat MemInfo() {
        Stat st = new Stat();
        // The Process object is fetched on the first call and reused on later calls.
        if( _currentProcess == null ){
            _currentProcess = Process.GetCurrentProcess();
        }
        st.usedSysMemory = _currentProcess.WorkingSet64;
        st.peakSysMemory = _currentProcess.PeakWorkingSet64;

        // Free and total system memory are not measured here and always report zero.
        st.freeSysMemory = 0;
        st.totalSysMemory = 0;

        st.monoHeap = Profiler.GetMonoHeapSize();
        st.monoUsed = Profiler.GetMonoUsedSize();
        // This running maximum only grows, so heap sizes of 40, 60 and 50 give monoHeapPeak values
        // of 40, 60 and 60.
        if (st.monoHeap > _peakMono) {
            _peakMono = st.monoHeap;
        }
        st.monoHeapPeak = _peakMono;

        return st;
    }

    public void DebugMemory(string annotation) {
    }
}
