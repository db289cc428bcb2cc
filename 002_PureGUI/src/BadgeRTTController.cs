/*
 * Exposes a badge render-to-texture entry point whose body does nothing.
 */
using UnityEngine;

public class BadgeRTTController : MonoBehaviour
{
    public void RenderToTextureBadge()
    {
    }
}
