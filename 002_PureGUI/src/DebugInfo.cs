/*
 * Opens a debug form when its DebugInfoInitializer reports a swipe, but only in the scene named by
 * EnableInScene and only when Feature.IsItStage() returns true.
 */
using UnityEngine;

public class DebugInfo : MonoSingleton<DebugInfo>
{
    DebugInfoInitializer initializer;
    bool _inited = false;
    DebugTool _debugTool;

    public string EnableInScene = string.Empty;

    /// <summary>
    /// Repeat calls return early, so the handler is subscribed once; needs a DebugInfoInitializer
    /// on the same GameObject.
    /// </summary>
    public void Init()
    {
        if (_inited)
            return;

        initializer = gameObject.GetComponent<DebugInfoInitializer>();
        initializer.OpenFormCallback += OpenFormHandler;
        initializer.Init();

        _inited = true;
    }

    private void OpenFormHandler()
    {
        if (Application.loadedLevelName != EnableInScene) return;

        if (!Feature.IsItStage())
            return;
            
        // Built on the first qualifying swipe and reused after that.
        if (_debugTool == null)
        {
            _debugTool = new DebugTool(null);
            _debugTool.SetupTool();
        }
        _debugTool.ShowForm();
    }
}
