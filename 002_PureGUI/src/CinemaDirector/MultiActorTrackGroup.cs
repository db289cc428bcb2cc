using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
	/// <summary>
	/// Multi Actor Group. Aggregates 1 or more Actors.
	/// </summary>
	[TrackGroup("MultiActor Track Group", TimelineTrackGenre.MultiActorTrack)]
	public class MultiActorTrackGroup : TrackGroup
	{
		/// <summary>
		/// Initialized so Actors is never null unless a caller assigns null through the setter.
		/// </summary>
		[SerializeField]
		private List<Transform> actors = new List<Transform>();

		/// <summary>
		/// The List of Actors belonging to this group.
		/// </summary>
		public List<Transform> Actors
		{
			get { return actors; }
			set { actors = value; }
		}

		public override Transform[] GetActors()
		{
			return actors.ToArray();
		}
	}
}
