/*
 * Shows whether the form's widget is active by writing the state into a text sprite on every
 * frame.
 */
using UnityEngine;

public class FormTest : PureGUI.PureForm {
    public PureGUI.PureSprite Text;

    void Update() {
        Text.Text = "Active: " + Widget.Active;
    }
}
