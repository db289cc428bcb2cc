/*
 * Drives the playing clip of the attached legacy Animation by hand. When playback starts, it sets
 * that clip's speed to zero and then advances the clip's time every frame by the GUI timer's
 * delta.
 */
using UnityEngine;

namespace PureGUI
{
	public class PureAnimationTimer : PureComponent
	{
		private bool cachedIsPlaying;
		private string currentClipName;

		private void LateUpdate()
		{
			if( cachedIsPlaying != animation.isPlaying )
			{
				cachedIsPlaying = animation.isPlaying;
				
				if( cachedIsPlaying )
				{
					foreach( AnimationState stat in animation )
					{
						if( animation.IsPlaying( stat.clip.name ) )
						{
							currentClipName = stat.clip.name;
							// Speed zero keeps Unity from advancing the clip, so the clip's time
							// moves only by PureTimer.DeltaTime, which counts unscaled real time.
							animation[ currentClipName ].speed = 0;
							break;
						}
					}
				}
			}
			
			if( cachedIsPlaying )
			{
				UpdateAnimation();
			}
		}
		
		private void UpdateAnimation()
		{
			animation[ currentClipName ].time += PureTimer.DeltaTime;
		}
	}
}
