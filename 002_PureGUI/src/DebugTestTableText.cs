/*
 * Two debug MonoBehaviours that move a GUI element along a Lissajous-style path around the screen
 * centre. Each picks random x and y frequencies in Start. DebugResourceSprite moves on every
 * frame. DebugTestTableText moves only while its coroutine runs, and turning it off snaps the
 * label back to the origin.
 */
using UnityEngine;
using System;
using System.Collections;
using PureGUI;

public class DebugResourceSprite : MonoBehaviour
{
	public PureGUI.PureResourceSprite Sprite;
	float dx;
	float dy;

	void Start()
	{
		// The x and y rates are independent, so the path is an ellipse only when they happen to
		// match.
		dx = UnityEngine.Random.Range(0.1f, 1.0f);
		dy = UnityEngine.Random.Range(0.1f, 1.0f);
	}

	void Update()
	{
		// The amplitude is 40% of the screen size, so the sprite stays inside the screen around a
		// centred origin.
		Sprite.Transform.X = Mathf.Cos(Time.realtimeSinceStartup * dx) * Screen.width * 0.4f;
		Sprite.Transform.Y = Mathf.Sin(Time.realtimeSinceStartup * dy) * Screen.height * 0.4f;
		Sprite.Transform.UpdateTransform();
	}
}

public class DebugTestTableText : MonoBehaviour
{
	public PureGUI.PureWidget Widget;
	public PureGUI.PureLORLEBEXLabelWidget Sprite;
	float dx;
	float dy;
	float px;
	float py;

	void Start()
	{
		dx = UnityEngine.Random.Range(0.1f, 1.0f);
		dy = UnityEngine.Random.Range(0.1f, 1.0f);
	}

	public void UseAnimation(bool flag)
	{
		if(flag)
			StartCoroutine("Animate");
		else
		{
			// Stops the coroutine by name, which only works because it was started by the same
			// string, then resets the position to 0,0.
			StopCoroutine("Animate");
			Sprite.Transform.X = 0;
			Sprite.Transform.Y = 0;
			Sprite.Transform.UpdateTransform();
		}			
	}

	IEnumerator Animate()
	{
		while(true)
		{
			Sprite.Transform.X = Mathf.Cos(Time.realtimeSinceStartup * dx) * Screen.width * 0.4f;
			// The vertical swing is 10% of the screen height, which is flatter than the sprite
			// variant's 40%.
			Sprite.Transform.Y = Mathf.Sin(Time.realtimeSinceStartup * dy) * Screen.height * 0.1f;
			Sprite.Transform.UpdateTransform();
			yield return null;
		}
	}
}
