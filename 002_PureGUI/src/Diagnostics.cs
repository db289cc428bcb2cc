/*
 * Keeps named Stopwatch-based timers in a static registry: CreateWatcher registers or returns one,
 * GetWatcher looks it up, DestroyWatcher stops and removes it, and ToString reports elapsed
 * milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;

public class Diagnostics
{
    static Dictionary<string, DiagnosticsWatcher> watchers = new Dictionary<string, DiagnosticsWatcher>();

    /// <summary>
    /// An existing name returns the registered watcher untouched, so start is ignored for it.
    /// </summary>
    public static DiagnosticsWatcher CreateWatcher(string name, bool start = false)
    {
        if (watchers.ContainsKey(name))
            return watchers[name];
        var watcher = new DiagnosticsWatcher(name);
        watchers.Add(name, watcher);
        if (start)
            watcher.Start();
        return watcher;
    }

    /// <summary>
    /// Unknown names are ignored; both branches stop the watcher before it is removed.
    /// </summary>
    public static void DestroyWatcher(string name, bool log = false)
    {
        if (!watchers.ContainsKey(name))
            return;
        if (log) {
            watchers[name].StopAndLog();
        } else {
            watchers[name].Stop();
        }
        watchers.Remove(name);
    }

    public static DiagnosticsWatcher GetWatcher(string name)
    {
        // Returns null for names never created or already destroyed.
        if (!watchers.ContainsKey(name))
            return null;
        return watchers[name];
    }
}

public class DiagnosticsWatcher
{
    Stopwatch stopwatch;

    internal DiagnosticsWatcher(string name)
    {
        Name = name;
        stopwatch = new Stopwatch();
    }

    public string Name { get; private set; }

    /// <summary>
    /// Stopwatch resumes rather than resets, so elapsed time adds up across Start and Stop pairs.
    /// </summary>
    public void Start()
    {
        stopwatch.Start();
    }

    public void Stop()
    {
        stopwatch.Stop();
    }

    public void Log()
    {
    }

    public void StopAndLog()
    {
        stopwatch.Stop();
    }

    public override string ToString()
    {
        return string.Format("Watcher \"{0}\", elapsed {1} ms", Name, stopwatch.ElapsedMilliseconds);
    }
}
