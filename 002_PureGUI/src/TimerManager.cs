using System;
using System.Collections.Generic;

/// <summary>
/// Runs callbacks once server time reaches each entry's At (seconds), using one coroutine polling
/// every frame.
/// </summary>
public class TimerManager
{
    public enum TimerDataType
    {
        unspecified,
        quest,
        inboxMsg
    }

    public class TimerData : IComparable<TimerData>
    {
        public int Id = 0; // Unique Id number fot timer data.
        public int At = 0; // When to invoke Cb.
        public Action Cb = null; // Callback function.
        public TimerDataType Type = TimerDataType.unspecified; // Type of TimerData. Used to kill entries of specific type only.

        // We sort in ascending order and insert new element even if there is the same.
        public int CompareTo(TimerData other)
        {
            return At.CompareTo(other.At);
        }
    }
    #region Singleton
    private static TimerManager _instance;
    private TimerManager() { }

    public static TimerManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new TimerManager();
            return _instance;
        }
    }
    #endregion

    // We sort in ascending order and insert new element even if there is the same.
    private List<TimerData> _queue = new List<TimerData>();
    private Job _waitingJob = null;

    public void Register(int id, int at, Action cb, TimerDataType type)
    {
        // A repeat registration with the same id and type is ignored, even if its time or callback
        // differs.
        TimerData currEntry = _queue.Find(i => i.Id == id && i.Type == type);
        if (currEntry != null)
            return;

        _queue.Add(new TimerData { Id = id, At = at, Cb = cb, Type = type });
        // List.Sort is not stable, so entries sharing the same At may run in any order.
        _queue.Sort();

        // The coroutine is started only when none is running; after Clear() kills it, the next
        // Register starts a new one.
        if (!JobHelper.is_running(_waitingJob))
        {
            _waitingJob = new Job(WaitingRoutine());
        }
    }

    /// <summary>
    /// Removes only the first entry with this id, whatever its type.
    /// </summary>
    public void Unregister(int id)
    {
        TimerData currEntry = _queue.Find(i => i.Id == id);
        if (currEntry == null)
            return;

        _queue.Remove(currEntry);
    }

    public void Clear()
    {
        JobHelper.kill_job(_waitingJob);
        _queue.Clear();
    }

    public void ClearOfType(TimerDataType type)
    {
        _queue.RemoveAll(el => el.Type == type);
    }

    private System.Collections.IEnumerator WaitingRoutine()
    {
        while (true)
        {
            int now = SyncQueue.get.serverTimeSec;

            // Each entry is removed before its callback runs, so a callback may register or
            // unregister timers safely. An exception there stops the routine and leaves later
            // entries waiting.
            while (_queue.Count > 0 && _queue[0].At <= now)
            {
                TimerData item = _queue[0];
                _queue.RemoveAt(0);

                item.Cb();
            }

            yield return null;
        }
    }
}
