// Stands in for Facebook's Unity SDK EditorFacebook, the editor's implementation of IFacebook (a sign-in service that can't be had here): does nothing.
using UnityEngine;

namespace Facebook
{
    public class EditorFacebook : MonoBehaviour, IFacebook
    {
    }
}
