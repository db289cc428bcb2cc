/*
 * Draws an on-screen debug panel of IMGUI buttons, shown only while the static ShowLodHUD is true.
 * The first row switches PerformanceMonitor between automatic and fixed status levels or triggers
 * a camera jolt. The second row sets shadow quality through SceneRenderMgr, and the third picks a
 * Unity quality level. Awake sizes everything from the screen once, so later resolution changes do
 * not move or resize the buttons.
 */
using UnityEngine;

public class LodHUD : MonoBehaviour
{
    private int _left;

    private int _panelWidth;
    private int _width = 50;
    private int _height = 30;
    private int _top = 80;
    private const int Padding = 10;
    public static bool ShowLodHUD = false;

    private bool m_waterEnable = true;

    private bool m_cloudLogicEnable = true;
    private bool m_cloudRenderEnable = true;
    private bool m_DepthEnable = true;

    /// <summary>
    /// Each button cell is one twentieth of each screen side. For 1920x1080 that gives 96x54 cells,
    /// _top 108, _panelWidth 4*96+30 = 414 and _left 960-207 = 753.
    /// </summary>
    private void Awake()
    {
        _width = Screen.width / 20;
        _height = Screen.height / 20;
        _top = Screen.height / Padding;

        //5 settings Auto, CG0, CG1, CG2, Boom

        _panelWidth = 4 * _width + 3 * Padding;
        _left = Screen.width / 2 - _panelWidth / 2;
    }

    private void OnGUI()
    {
        if (!ShowLodHUD)
        {
            return;
        }

        // OnGUI rebuilds every button on each GUI event, and GUI.Button returns true only on the
        // event where the click completes, so each branch runs once per click. Column i sits at
        // _left + i*(_width+Padding).
        if (GUI.Button(new Rect(_left, _top, _width, _height), "Auto"))
        {
            // Hands control back to UpdateStatus so that the measured FPS can move the level
            // again.
            PerformanceMonitor.get.ChangeStatusInUpdateStatus = true;
        }

        if (GUI.Button(new Rect(_left + _width + Padding, _top, _width, _height), "Lod0"))
        {
            // Automatic updates are switched off first so that the next UpdateStatus call does not
            // overwrite the forced level.
            PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
            PerformanceMonitor.get.CurrentStatus = PerformanceStatus.High;
        }

        if (GUI.Button(new Rect(_left + 2 * _width + Padding * 2, _top, _width, _height), "Lod1"))
        {
            PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
            PerformanceMonitor.get.CurrentStatus = PerformanceStatus.Medium;
        }

        if (GUI.Button(new Rect(_left + 3 * _width + Padding * 3, _top, _width, _height), "Lod2"))
        {
            PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
            PerformanceMonitor.get.CurrentStatus = PerformanceStatus.Low;
        }

        if (GUI.Button(new Rect(_left + 4 * _width + Padding * 4, _top, _width, _height), "! Boom !"))
        {
            GameCamera.get.viewControl.AddNewJolt(3.0f, 1f, Vector3.zero);
        }

        int top1 = _top + _height * 2;
        var shift = 1;

        // The shadow row starts at column 1 and sits two button heights below _top, which leaves a
        // gap of one button height under the first row.
        if (GUI.Button(new Rect(_left + _width + Padding, top1, _width, _height), "None"))
        {
            SceneRenderMgr.instance.SetShadowQuality(SceneRenderMgr.SHADOW_QUALITY_ENUM.NONE);
        }
        shift++;

        if (GUI.Button(new Rect(_left + shift * _width + shift * Padding, top1, _width, _height), "Simple"))
        {
            SceneRenderMgr.instance.SetShadowQuality(SceneRenderMgr.SHADOW_QUALITY_ENUM.SIMPLE);
        }
        shift++;

        if (GUI.Button(new Rect(_left + shift * _width + shift * Padding, top1, _width, _height), "Good"))
        {
            SceneRenderMgr.instance.SetShadowQuality(SceneRenderMgr.SHADOW_QUALITY_ENUM.GOOD, true);
        }
        shift++;

        if (GUI.Button(new Rect(_left + shift * _width + shift * Padding, top1, _width, _height), "Exelent"))
        {
            SceneRenderMgr.instance.SetShadowQuality(SceneRenderMgr.SHADOW_QUALITY_ENUM.EXCELLENT, true, true);
        }
        shift++;

        shift++;

        int top1_2 = _top + _height * 3;
        var shift1_2 = 1;

        // The third row follows directly under the shadow row. The true argument tells Unity to
        // apply expensive changes such as anti-aliasing at once.
        if (GUI.Button(new Rect(_left + _width + Padding, top1_2, _width, _height), "Fast full"))
        {
            QualitySettings.SetQualityLevel(0, true);
        }
        shift1_2++;

		if (GUI.Button(new Rect(_left + shift1_2 * _width + shift1_2 * Padding, top1_2, _width, _height), "Fast half"))
        {
            QualitySettings.SetQualityLevel(1, true);
        }
        shift1_2++;

        if (GUI.Button(new Rect(_left + shift1_2 * _width + shift1_2 * Padding, top1_2, _width, _height), "Fast quater"))
        {
            QualitySettings.SetQualityLevel(2, true);
        }
        shift1_2++;

        if (GUI.Button(new Rect(_left + shift1_2 * _width + shift1_2 * Padding, top1_2, _width, _height), "Fast eights"))
        {
            QualitySettings.SetQualityLevel(3, true);
        }
        shift1_2++;
    }
}
