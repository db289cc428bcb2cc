/*
 * Shows a debug overlay through OnGUI while the static showWaypointHUD is true. One button logs
 * the current camera waypoint, and with IsFlyBy two more buttons snap FlyBy animation curves or
 * play the fly-by.
 */
using UnityEngine;
public class WaypointHUD : MonoSingleton<WaypointHUD>
{
	public bool IsFlyBy = true;

	private int _width = 150;

	private int _height = 50;

	private int _top = 80;

	private int _left;

	public static bool showWaypointHUD;

	private int _panelWidth;

	/// <summary>
	/// Sizes come from the screen. Height is 1/20 and top is 1/10 of the screen height, and the
	/// first button ends 10 pixels left of centre; for example, width 1920 gives left
	/// 960-150-10=800.
	/// </summary>
	private void Awake()
	{
		_height = Screen.height / 20;
		_top = Screen.height / 10;
		_left = Screen.width / 2 - _width - 10;
	}

	private void OnGUI()
	{
		if (!showWaypointHUD)
		{
			return;
		}
		if (GUI.Button(new Rect(_left, _top, _width, _height), "Snap waypoint"))
		{
			zalleZo.Debug(this, string.Format("[Snap waypoint] {0}", CameraPlayer.GetCurrentWaypoint()));
		}
		if (IsFlyBy)
		{
			if (GUI.Button(new Rect(_left + _width + 20, _top, _width, _height), "Snap animation curves"))
			{
				MonoSingleton<FlyBy>.get.SnapAnimationCurves();
			}
			// The third button is 100 pixels wide and starts 30 pixels after the second.
			if (GUI.Button(new Rect(_left + _width * 2 + 30, _top, 100f, _height), "Fly"))
			{
				MonoSingleton<FlyBy>.get.Play();
			}
		}
	}
}
