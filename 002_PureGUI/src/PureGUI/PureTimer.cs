/*
 * GUI clock based on unscaled real time. The instance returned by PureCamera is advanced by
 * TickStart and TickUpdate. The static DeltaTime and SmoothDeltaTime read that instance and return
 * 0 when there is no PureCamera.
 */
using System.Collections;
using UnityEngine;
using PureGUI;

namespace PureGUI
{
	public sealed class PureTimer
	{
		private const float MaxDelta = 0.33333334f;
		
		private float deltaTime;
		private float lastTime;
		private float smoothDeltaTime;
		
		public PureTimer()
		{
		}
		
		private static PureTimer Instance
		{
			get
			{
				if( PureCamera.IsInstantiated )
					return PureCamera.Instance.GetPureTimer();
				else
					return null; 
			}
		}

		public static float DeltaTime
		{
			get
			{
				float result = 0.0f;

				if( PureCamera.IsInstantiated )
				    result = PureCamera.Instance.GetPureTimer().deltaTime;

				return result;
			}
		}

		public static float SmoothDeltaTime
		{
			get
			{
				float result = 0.0f;

				if( PureCamera.IsInstantiated )
				    result = PureCamera.Instance.GetPureTimer().smoothDeltaTime;

				return result;
			}
		}
		
		public void TickStart()
		{
			lastTime = Time.realtimeSinceStartup;
			deltaTime = smoothDeltaTime = 0;
		}
		
		public void TickUpdate()
		{
			if( Application.isPlaying )
			{
				// Gaps are capped at MaxDelta, about one third of a second, so a 2 s stall counts
				// as 0.333 s. The Lerp factor is 1, so smoothDeltaTime equals deltaTime.
				deltaTime = Mathf.Clamp( Time.realtimeSinceStartup - lastTime, 0, MaxDelta );
				lastTime = Time.realtimeSinceStartup;
				smoothDeltaTime = Mathf.Lerp( smoothDeltaTime, deltaTime, 1 - 0 );
			}
			else
			{
				deltaTime = smoothDeltaTime = 0; // to break moving animations if you move form to unactive state
			}
		}
		
		/// <summary>
		/// Waits the given number of real seconds, independent of Time.timeScale; zero or a
		/// negative value finishes without yielding.
		/// </summary>
		public static IEnumerator Wait( float seconds )
		{
			float t = Time.realtimeSinceStartup;
			while( Time.realtimeSinceStartup - t < seconds )
			{
				yield return null;
			}
		}
	}
}
