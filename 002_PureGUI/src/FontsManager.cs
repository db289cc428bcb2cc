/*
 * Downloads an asset bundle from a URL, loads a bitmap font by name from it and keeps an
 * instantiated copy. Apply hands that copy to the font manager, which replaces the fonts in the
 * scene. LoadFont clears any previous font and bundle, sets State to in progress and starts the
 * coroutine. The coroutine ends by setting State to Success or Failure, so callers watch State
 * before calling Apply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Helper to create Fonts container and Download it and change Font
public class FontsManager : MonoSingleton<FontsManager>
{
    public FontDownloadState State;
    public exBitmapFont BitmapFont;

    private AssetBundle bundle;

    public void Apply()
    {
        exFontManager.Instance.Font = BitmapFont;
        exFontManager.Instance.ReplaceSceneFonts();
    }

    public void LoadFont(string url, string name)
    {
        // A second request while one is running is rejected, not queued.
        if (State == FontDownloadState.InProgress)
        {
            zalleZo.Warn(this, "Already in progress.");
            return;
        }

        Clear();
        State = FontDownloadState.InProgress;
        StartCoroutine(LoadFontRoutine(url, name));
    }

    IEnumerator LoadFontRoutine(string url, string name)
    {
        var www = new WWW(url);

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            zalleZo.Error(this, "Loading font bundle is failed: " + www.error);
            State = FontDownloadState.Failure;
        }
        else
        {
            bundle = www.assetBundle;
            if (bundle == null)
            {
                zalleZo.Error(this, "Loading font asset bundle is failed.");
                State = FontDownloadState.Failure;
            }
            else
            {
                var bitmapFont = bundle.Load(name) as exBitmapFont;
                if (bitmapFont == null)
                {
                    zalleZo.Error(this, "Loading BitmapFont from asset bundle is failed.");
                    State = FontDownloadState.Failure;
                }
                else
                {
                    // The copy is owned here, and Clear later destroys it.
                    BitmapFont = Instantiate(bitmapFont) as exBitmapFont;
                    State = FontDownloadState.Success;
                }
            }
            // Unload(false) frees the bundle data but keeps objects already loaded from it, so the
            // font copy stays usable.
            if (bundle != null)
                bundle.Unload(false);

        }
    }

    public void Clear()
    {
        if (BitmapFont != null)
        {
            Destroy(BitmapFont);
            BitmapFont = null;
        }

        if (bundle != null)
        {
            bundle.Unload(true);
            bundle = null;
        }
    }
}
