/*
 * Holds soundtrack descriptions loaded from config and lets callers iterate them either in array
 * order or by ascending priority. The nested comparer drives the priority ordering.
 */
using System.Collections;
using System.Collections.Generic;


public class SoundTrackCollection
{
    public SoundTrack[] tracks;

    public IEnumerable<SoundTrack> Tracks()
    {
        foreach (var track in tracks)
        {
            yield return track;
        }
    }

    /// <summary>
    /// Sorts a copy, so the tracks array keeps its order; for priorities 3, 1 and 2, the result is
    /// 1, 2, 3. List.Sort is not stable, so tracks with equal priorities may come out in any order.
    /// </summary>
    public IEnumerable<SoundTrack> TracksByPriority()
    {
        List<SoundTrack> sorted = new List<SoundTrack>(tracks);
        sorted.Sort(new SoundTrackComparer());
        foreach (var track in sorted)
        {
            yield return track;
        }
    }

    public class SoundTrack
    {
        public string playlist;
        public string name;
        public string url;
        public int priority;
        public int version;
    }
    class SoundTrackComparer : IComparer<SoundTrack>
    {
        public int Compare(SoundTrack x, SoundTrack y)
        {
            if (x.priority > y.priority)
            {
                return 1;
            }
            else if (x.priority < y.priority)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
