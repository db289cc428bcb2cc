using System;
using System.Collections.Generic;

namespace CinemaDirector
{
	[AttributeUsage( AttributeTargets.Class )]
	/// <summary>
	/// Attribute used for creating a <see cref="TrackGroup"/> of an appropriate type.
	/// Each group exists for one or more <see cref="TimelineTrackGenre" />.
	/// </summary>
	public class TrackGroupAttribute : Attribute
	{
		private string label;
		private List<TimelineTrackGenre> trackGenres = new List<TimelineTrackGenre>();

		/// <summary>
		/// Creates an Attribute meant for applying to a <see cref="TrackGroup"/>.
		/// </summary>
		/// <param name="label">The label of the group.</param>
		/// <param name="TrackGenres">Appropriate<see cref="TimelineTrackGenre"/> where the <see cref="TrackGroup"/> will be allowed to exist.</param>
		public TrackGroupAttribute( string label, params TimelineTrackGenre[] TrackGenres )
		{
			this.label = label;
			// With no genres given the list stays empty. An explicit null array makes AddRange
			// throw.
			trackGenres.AddRange( TrackGenres );
		}

        public string Label
        {
			get { return label; }
		}

        public TimelineTrackGenre[] AllowedTrackGenres
        {
			// Returns a new array each call, so callers cannot change the attribute's stored
			// genres.
			get { return trackGenres.ToArray(); }
		}
	}
}
