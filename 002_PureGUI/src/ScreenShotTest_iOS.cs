/*
 * Captures the screen on iOS when three fingers rest on it, then shows the capture centred until
 * the fingers lift. The Start coroutine polls the touches on every frame. OnGUI draws the current
 * texture. Each capture cycles between two texture formats and shows the name of the format used.
 */
using UnityEngine;
using System.Collections;

public class ScreenShotTest_iOS : MonoBehaviour {
    bool testEnabled;
    Texture2D tex = null;
    TextureFormat[] formats = new TextureFormat[]{TextureFormat.RGB24,TextureFormat.ARGB32};
    /// <summary>
    /// Starts at -1 so that the first capture moves it to index 0.
    /// </summary>
    int currentFormat = -1;

    IEnumerator Start () {
        // -1 marks that no three-finger timer is running.
        float t = -1.0f;
        while (Application.isPlaying) {
            bool touched = Input.touchCount == 3;
            if(!testEnabled && touched){
                if(t == -1.0f){
                    t = Time.realtimeSinceStartup;
                } else if(t +1.0f < Time.realtimeSinceStartup){
                    TakeScreen();
                    testEnabled = true;
                    t = -1.0f;
                }
            }
            // Lifting the fingers hides the overlay and allows the next capture.
            if(!touched) testEnabled = false;

            yield return null;
        }
    }
	
	void OnGUI () {
        if (testEnabled && tex != null) {
            GUI.color = new Color(0.5f,0.5f,0.5f,0.75f);
            // A grey, 75% opaque copy 5 pixels larger on each side is drawn first and acts as a
            // frame around the 400x300 image.
            GUI.DrawTexture(new Rect(Screen.width/2-205, Screen.height/2-155, 410, 310), tex);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 150, 400, 300), tex);
            GUI.Label(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 170, 400, 20), "Format: " + formats[currentFormat].ToString());
        }
	}

    void TakeScreen() {
        // The previous capture is destroyed before a new one is made, so the textures do not pile
        // up.
        if (tex != null) Destroy(tex);
        StartCoroutine(TakeScreenR());
    }

    IEnumerator TakeScreenR() {
        // Waiting for the end of the frame means ReadPixels copies the fully rendered frame.
        yield return new WaitForEndOfFrame();
        // The sequence of indices runs -1, 0, 1, 0, 1, which alternates between RGB24 and ARGB32.
        currentFormat = (currentFormat + 1) % formats.Length;
        tex = new Texture2D(Screen.width, Screen.height, formats[currentFormat], false);

        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
 
        // Apply uploads the pixels that were read so the texture can be drawn.
        tex.Apply();
    }
}
