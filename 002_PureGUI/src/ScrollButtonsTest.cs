/*
 * On start, swaps the form prefab reference for a live instance and fills its widgets.
 */
using UnityEngine;

public class ScrollButtonsTest : MonoBehaviour {

    public ScrollTestForm TestForm;

	// Use this for initialization
	void Start () {
	    TestForm = (ScrollTestForm) Instantiate(TestForm);
        TestForm.UpdateWidgets();
	}
}
