/*
 * Moves the form's widget with the arrow keys at Speed units per second. The widget's transform is
 * updated after the position changes.
 */
using UnityEngine;
using PureGUI;

public class TempClippingInput : PureForm {
    public float Speed = 100.0f;

    void Update() {
        if (Input.GetKey(KeyCode.RightArrow)) {
            // Scaling by deltaTime keeps the speed independent of frame rate; with Speed 100 at
            // 0.02 s per frame the widget moves 2 units.
            Widget.Transform.X += Time.deltaTime * Speed;
        }
        if (Input.GetKey(KeyCode.LeftArrow)) {
            Widget.Transform.X -= Time.deltaTime * Speed;
        }
        if (Input.GetKey(KeyCode.UpArrow)) {
            // Up decreases Y, so Y grows downward in this coordinate space.
            Widget.Transform.Y -= Time.deltaTime * Speed;
        }
        if (Input.GetKey(KeyCode.DownArrow)) {
            Widget.Transform.Y += Time.deltaTime * Speed;
        }

        // Applies the changed X and Y; the position fields alone are not applied until this call.
        Widget.Transform.UpdateTransform();
    }
}
