/*
 * Singleton on the UI camera that polls screen size and fullscreen state each Update and raises
 * callbacks when they change. It also owns a BubbleRotator, toggles GUI visibility and exposes
 * GuiLocked. Awake records the starting values, so the first Update reports no change. Setting
 * GuiLocked disables the current EventSystem input module while locked and re-enables it when
 * unlocked, so the UI stops getting pointer events.
 */
using System;
using UnityEngine;

public class UICamera : MonoSingleton<UICamera>
{
    public GameObject ScreenshotHolder;
    public Canvas FormCanvas;

    public int DepthBuffer;
    public int WsaDepthBuffer = 16;
    public RenderTextureFormat ScreenshotTextureFormat = RenderTextureFormat.Default;
    public RenderTextureFormat WsaScreenshotTextureFormat = RenderTextureFormat.Default;

    private int _screenWidth;
    private int _screenHeight;
    public Action OnScreenDimensionChangeCallback;
    public Action<bool> OnFullscreenChanged;
    private bool _full_screen;
    private bool _guiLocked;

    private BubbleRotator _bubbleRotator = new BubbleRotator();

    private void Awake()
    {
        RememberScreenSize();
        _full_screen = Screen.fullScreen;
    }

    private void Update()
    {
        ControlScreenSizeChange();
        ControlFullscreen();
    }

    private void ControlScreenSizeChange()
    {
        // Compares against the size stored at Awake or at the last change, so each resize fires
        // once; the stored size is updated after the callback.
        if (_screenWidth != Screen.width || _screenHeight != Screen.height)
        {
            if (OnScreenDimensionChangeCallback != null)
                OnScreenDimensionChangeCallback();
            RememberScreenSize();

            // A resize is also reported to LostDeviceCheckerMgr, but only once it is initialized.
            if (LostDeviceCheckerMgr.Initialized)
                LostDeviceCheckerMgr.instance.MarkWhatCouldBeLostDevice();
        }
    }

    private void ControlFullscreen()
    {
        if (_full_screen != Screen.fullScreen)
        {
            _full_screen = Screen.fullScreen;
            if (OnFullscreenChanged != null)
                OnFullscreenChanged(_full_screen);
        }
    }

    private void RememberScreenSize()
    {
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
    }

    public BubbleRotator GetRotator()
    {
        return _bubbleRotator;
    }

    internal void ShowHideGUI()
    {
        // Each object is flipped from its own current state rather than set to a shared value.
        gameObject.SetActive(!gameObject.activeSelf);
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.BubblesCamera.gameObject.SetActive(!GameCamera.get.BubblesCamera.gameObject.activeSelf);
        }
    }

    public bool GuiLocked
    {
        get
        {
            return _guiLocked;
        }
        set
        {
            _guiLocked = value;
            if(UnityEngine.EventSystems.EventSystem.current != null)
            {
                UnityEngine.EventSystems.BaseInputModule currentInputModule = UnityEngine.EventSystems.EventSystem.current.currentInputModule;
                if(currentInputModule != null)
                    currentInputModule.enabled = (_guiLocked == false);
            }
        }
    }
}
