using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// The Director Group is a special type of group that is made to only handle Director Tracks.
	/// </summary>
	[TrackGroup("Director Group", TimelineTrackGenre.GlobalTrack)]
	public sealed class DirectorGroup
		: TrackGroup
	{
	}
}
