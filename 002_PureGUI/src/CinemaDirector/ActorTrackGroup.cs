using UnityEngine;

namespace CinemaDirector
{
	[TrackGroup("Actor Track Group", TimelineTrackGenre.ActorTrack)]
	public class ActorTrackGroup : TrackGroup
	{
		/// <summary>
		/// Serialized so Unity stores the actor reference with the cutscene.
		/// </summary>
		[SerializeField]
		private Transform actor;

		/// <summary>
		/// The Transform of interest for the group
		/// </summary>
		public Transform Actor
		{
			get { return actor; }
			set { actor = value; }
		}

		public override Transform[] GetActors()
		{
			return new Transform[] { actor };
		}
	}
}
