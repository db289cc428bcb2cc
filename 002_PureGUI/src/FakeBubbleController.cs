/*
 * Tints a progress fill image from green through yellow to red as the value falls, unless
 * `isConstantColor` freezes the current colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class FakeBubbleController : MonoBehaviour {
    private const float YELLOW_PART = 0.5f;
    private const float RED_PART = 0.1f;
    private const float MAX_COLOR = 1.0f;

    public Image fill;
    public bool isConstantColor = false;

    public void OnProgress(float value) {
        if (isConstantColor) {
            return;
        }

        // Above 0.5, red rises as the value drops while green stays full. For example, 0.75 gives
        // r = 1 - 0.25/0.5 = 0.5, and 1.0 gives pure green.
        if (value > FakeBubbleController.YELLOW_PART) {
            float delta = value - FakeBubbleController.YELLOW_PART;
            float r = MAX_COLOR - delta / FakeBubbleController.YELLOW_PART;
            Color color = new Color(r, MAX_COLOR, 0f, MAX_COLOR);
            fill.color = color;
        } else if (value > FakeBubbleController.RED_PART) {
            float delta = value - FakeBubbleController.RED_PART;
            float g = delta / (FakeBubbleController.YELLOW_PART - FakeBubbleController.RED_PART);
            Color color = new Color(MAX_COLOR, g, 0f, MAX_COLOR);
            fill.color = color;
        } else {
            // Values of 0.1 or less, including negative ones, show solid red.
            fill.color = Color.red;
        }
    }
};
