/*
 * Shows a dialog and keeps swapping in randomly chosen objects for its 3D renderer setup. The
 * coroutine first logs a digit-formatting test. It stops at once when there are no objects.
 * Otherwise it waits one frame, instantiates the dialog, and then loops forever, instantiating a
 * random object every ShowTime seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PureGUI;

public class Renderer3DTest : MonoBehaviour {
    public PureWidget Dialog;
    public GameObject[] ObjectsToRender;
    public float ShowTime = 1.0f;

    IEnumerator Start() {
        zalleZo.Debug(this, PureTextHelper.ToDigitNumber("123400007"));
        // With an empty array, Random.Range below would have no valid index, so the coroutine ends
        // before creating the dialog.
        if(ObjectsToRender.Length == 0) yield break;
        yield return null;
        
        PureWidget dialog = Instantiate(Dialog) as PureWidget;
        while (true) {

            PureRenderer3DSetup renderer = dialog.GetComponent<PureRenderer3DSetup>();
            // The int overload of Random.Range excludes its upper bound, so with 3 objects the
            // index is 0, 1 or 2.
            renderer.ObjectToRender = GameObject.Instantiate(ObjectsToRender[UnityEngine.Random.Range(0, ObjectsToRender.Length)]) as GameObject;
            yield return new WaitForSeconds(ShowTime);
        }
    }
}
