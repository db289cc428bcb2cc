// Stands in for ex2D's exPlane (a renderer that can't be had here): holds its anchor; both anchor namings that the game uses name the same points.
using UnityEngine;

public class exPlane : MonoBehaviour
{
    public enum Anchor
    {
        TopLeft,
        TopCenter,
        TopRight,
        MidLeft,
        MidCenter,
        MidRight,
        BotLeft,
        BotCenter,
        BotRight,
        UpperLeft = TopLeft,
        UpperCenter = TopCenter,
        UpperRight = TopRight,
        MiddleLeft = MidLeft,
        MiddleCenter = MidCenter,
        MiddleRight = MidRight,
        LowerLeft = BotLeft,
        LowerCenter = BotCenter,
        LowerRight = BotRight
    }

    public Anchor anchor = Anchor.MidCenter;
}
