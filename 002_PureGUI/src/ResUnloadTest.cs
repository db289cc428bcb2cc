using UnityEngine;
using System.Collections;
using PureGUI;

public class ResUnloadTest : MonoBehaviour {

    public string TextureUrl;
    public string ResourcePath;
    public PureSprite SpriteObject;

    private bool loading;

    void OnGUI(){
        // Disabling the GUI while loading keeps a second download coroutine from starting before
        // the first one resets the flag.
        GUI.enabled = !loading;
        if (GUI.Button(new Rect( 10, 20, 120, 60), !loading ? "Load WWW" : "Loading...")) {
            // The flag is set before the coroutine starts, so on the next OnGUI call the buttons
            // are already disabled.
            loading = true;
            StartCoroutine(LoadTexture());
        }
        if (GUI.Button(new Rect(130, 20, 120, 60), "Load Resource")) {
            LoadResource();
        }
        // Clearing is only offered when the sprite holds a texture outside an atlas.
        GUI.enabled = !loading && SpriteObject.NormalState.Sprite.HaveNonAtlasTexture;
        if (GUI.Button(new Rect(250, 20, 120, 60), "Clear Texture")) {
            SpriteObject.NormalState.Sprite.ClearTextureResource();
        }
        GUI.enabled = true;
    }

    IEnumerator LoadTexture() {
        Debug.Log("Loading, please wait");
        WWW www = new WWW(TextureUrl);
        yield return www;

        if (!string.IsNullOrEmpty(www.error)) {
            Debug.LogError(www.error);
        } else {                
			// The texture is applied only when the download has no error text.
			SpriteObject.NormalState.Sprite.SetTexture(www.texture);
            SpriteObject.NormalState.Sprite.DestroableMethod = exSprite.DestroableSpriteType.Strong;
            Debug.Log("Loading complete");
        }
        // The flag is reset on both success and error, so a failed download does not leave the
        // buttons disabled.
        loading = false;
    }

    void LoadResource() {
        Texture2D resourceTexture = Resources.Load(ResourcePath) as Texture2D;
		SpriteObject.NormalState.Sprite.SetTexture(resourceTexture);
        // Textures from Resources are tagged Resource, while downloaded ones are tagged Strong, so
        // each kind can be released by its own path.
        SpriteObject.NormalState.Sprite.DestroableMethod = exSprite.DestroableSpriteType.Resource;
    }
}
