/*
 * Plays a named legacy Unity animation on the widget's object, automatically on enable when
 * AutoPlay is set. Play does nothing unless the widget's UseAnimation flag is on. It logs a
 * warning and stops if the name is empty or the object has no Animation component.
 */
using UnityEngine;

namespace PureGUI
{
[System.Serializable]
[RequireComponent(typeof(PureWidget))]
[AddComponentMenu("PureGUI/Animation Component")]
public class PureAnimation : PureComponent
	{
	[SerializeField]
	bool	autoPlay= true;
	[SerializeField]
	string	animationName = string.Empty;

	public bool AutoPlay
		{
		get { return autoPlay; }
		set { autoPlay = value; }
		}

	public string AnimationName
		{
		get { return animationName; }
		set { animationName = value; }
		}

	void OnEnable()
		{
		if (AutoPlay)
			{
			Play();
			}
		}

	public void Play()
		{
		if (this.Widget.UseAnimation)
			{
			if (string.IsNullOrEmpty(AnimationName)) {
				Debug.LogWarning("Widget UseAnimation == true but AnimationName Is null or empty");
				return;
			}
			// this.animation is Unity's legacy Animation component on this object, so it must hold
			// a clip with AnimationName.
			if (this.animation == null) 
				{
				Debug.LogWarning("Widget UseAnimation == true but AnimationComponent not found");
				return;
				}
			this.animation.Play(animationName);
			}
		}

	public bool IsPlaying
		{
		get {return this.animation.IsPlaying(animationName);}
		} 
	}
}
