/*
 * Lets a player contact support with a four-finger touch. Each frame, Update checks for exactly
 * four touches and starts a single job; if the fingers stay down for WaitingTime seconds, the job
 * captures the screen, downscales it to at most 800 pixels wide, JPEG-encodes it and passes it to
 * EmailManager to compose a support email. A cooldown follows. Only one job runs at a time: _job
 * is set on start and cleared by the completion handler. On stage builds with the debug option on,
 * four fingers toggle the UI camera instead, once per gesture.
 */
using System.Collections;
using UnityEngine;

public class SupportEventListener : MonoSingleton<SupportEventListener>
{
	private const int SupportTouchCount = 4;
	/// <summary>
	/// Maximum width, in pixels, of the attached screenshot.
	/// </summary>
	private const int newWidth = 800;

	public float WaitingTime = 2f;

	private Job _job;
	private Texture2D _tex;
	private byte[] _jpg;
	/// <summary>
	/// Set after the camera is toggled and cleared when the four-finger touch ends, so holding the
	/// touch toggles only once.
	/// </summary>
	private bool _uiCameraActivityUpdated = false;

	private static bool IsFourTouches()
	{
		return Input.touchCount == SupportTouchCount;                                                 
	}

	private void Update()
	{
		// While the debug GUI toggle is active, four-finger touches never open support.
		if (CheckShowHideGuiMode()) return;

		if (_job == null && IsFourTouches())
		{
			Compose();
		}
	}

	private bool HotKeyToSendLogsWithoutDialogsPressed ()
	{
		return Input.GetKey (KeyCode.L) &&
			Input.GetKey (KeyCode.O) &&
			Input.GetKey (KeyCode.Space);		
	}
		

	public void Compose(bool withoutDialog = false)
	{
		if (_job != null) return;

		// The completion handler is subscribed before start, so _job is cleared however the
		// coroutine ends, including an early yield break.
		_job = new Job(WaitForComposeSupport(withoutDialog));
		_job.jobComplete += JobCompleteHandler;
		_job.start();
	}

	private void DestroyJob()
	{
		_job.jobComplete -= JobCompleteHandler;
		_job = null;
	}

	void JobCompleteHandler(bool killed)
	{
		DestroyJob();
	}

	private IEnumerator WaitForComposeSupport(bool withoutDialog = false)
	{
		// withoutDialog skips the hold check and the capture, so _jpg keeps whatever an earlier
		// capture left, or null if there was none.
		if (!withoutDialog)
		{
			float waitUntil = Time.realtimeSinceStartup + WaitingTime;
			// Lifting any finger before WaitingTime has passed cancels without capturing anything.
			while (Time.realtimeSinceStartup < waitUntil)
			{
				if (IsFourTouches())
				{
					//remain alert
					yield return null;
				}
				else
				{
					yield break;
				}
			}

			// ReadPixels must run at end of frame so it reads the fully rendered frame.
			yield return new WaitForEndOfFrame();

			var width = Screen.width;
			var height = Screen.height;
			_tex = new Texture2D(width, height, TextureFormat.RGB24, false);
			_tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			_tex.Apply();

			yield return new WaitForEndOfFrame();

			// Keeps the aspect ratio; for example, 1600x900 gives scale 0.5, so the texture
			// becomes 800x450.
			if (width > newWidth)
			{
				var scale = (float)newWidth / width;
				var newHeight = (int)(height*scale);

				yield return StartCoroutine( TextureScaler.Scale(_tex, newWidth, newHeight, false) );
			}


			// Quality 75; the encoder works asynchronously and is polled each frame until isDone.
			JPGEncoder encoder = new JPGEncoder(_tex, 75);

			while (!encoder.isDone)
			{
				yield return null;
			}
			_jpg = encoder.GetBytes();

			Destroy(_tex);

		}

		bool emailComposed = false;
		// The callback sets the flag that releases the following wait loop.
		MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail(_jpg, ()=> emailComposed = true, withoutDialog);

		while (!emailComposed)
		{
			yield return null;
		}

		// Keeps _job non-null for WaitingTime after the email is composed, so touches during that
		// time start nothing.
		var time = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - time < WaitingTime)
		{
			// so it looks like user perceives the time to compose email better and doesn't double-tap
			yield return null;
		}
	}

	private bool CheckShowHideGuiMode()
	{
		// The flag resets once the four-finger touch ends, so the next four-finger touch toggles
		// the camera again.
		var isEventProccessedByDebugTools = ShowHideGUIMode();
		if (isEventProccessedByDebugTools)
		{
			if (IsFourTouches())
			{
				ActivateDiactivateUICamera();
			}
			else
				_uiCameraActivityUpdated = false;
		}

		return isEventProccessedByDebugTools;
	}
	
	private bool ShowHideGUIMode()
	{
		// Active only on stage builds, and only when DebugTool enables toggling the GUI by four
		// fingers.
		if (!Feature.IsItStage()) return false;
		return DebugTool.ShowHideGUIBy4Fingers; 
	}
	
	private void ActivateDiactivateUICamera()
	{
		if(_uiCameraActivityUpdated)
			return;
		
		MonoSingleton<UICamera>.get.ShowHideGUI();
		
		_uiCameraActivityUpdated = true;
	}
}
