/*
 * Exposes the skin assigned in the inspector through a static field, copied in Awake.
 */
using UnityEngine;

public class SkinUtilites : MonoBehaviour
{
    public GUISkin baseSkin;

    static public GUISkin skin;

    void Awake()
    {
        skin = baseSkin;
    }
}
