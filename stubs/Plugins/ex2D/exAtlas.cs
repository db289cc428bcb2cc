// Stands in for ex2D's exAtlas, a texture atlas (a renderer that can't be had here): the names of its elements, which sprites refer to by index.
using UnityEngine;

public class exAtlas : ScriptableObject
{
    public class Element
    {
        public string name;
    }

    public Element[] elements;
}
