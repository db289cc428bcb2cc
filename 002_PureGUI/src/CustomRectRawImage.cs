using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Raw image drawn as several quads, each mapping a position rect to a UV rect of the texture.
/// </summary>
public abstract class CustomRectRawImage : UnityEngine.UI.RawImage
{

    /// <summary>
    /// Fill both lists with matching entries: the uv list must be at least as long as the position
    /// list, or indexing it throws.
    /// </summary>
    protected abstract void SetupRects(List<Rect> inout_posRecArray, List<Rect> inout_uvRecArray);

    //From here https://forum.unity3d.com/threads/uv-mapping-and-the-position-mapping-of-an-image.478977/#post-3281635
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // check if we have texture
        Texture tex = this.mainTexture;
        // With no texture the mesh is left untouched, so the previous geometry stays.
        if (tex != null)
        {

            List<Rect> posRecArray = new List<Rect>();
            List<Rect> uvRecArray = new List<Rect>();

            SetupRects(posRecArray, uvRecArray);


            vh.Clear();

            // note that vertex colors are stored as 32 bit colors inside unity, so we need to cast it
            Color32 color32 = color;

            // add vertices & uvs
            int vertIndex = 0;

            for(int recIndex = 0; recIndex < posRecArray.Count; ++recIndex)
            {
                // pos of the rectangle we want to draw 
                Rect posRect = posRecArray[recIndex];

                // uvs of the rectangle inside the source texture 
                Rect uvRect = uvRecArray[recIndex];
                
                // This Adds 4 total vertices
                vh.AddVert(new Vector3(posRect.xMin, posRect.yMin), color32, new Vector2(uvRect.xMin, uvRect.yMin));
                // Vertices go clockwise from bottom-left so both triangles face the same way.
                vh.AddVert(new Vector3(posRect.xMin, posRect.yMax), color32, new Vector2(uvRect.xMin, uvRect.yMax));
                vh.AddVert(new Vector3(posRect.xMax, posRect.yMax), color32, new Vector2(uvRect.xMax, uvRect.yMax));
                vh.AddVert(new Vector3(posRect.xMax, posRect.yMin), color32, new Vector2(uvRect.xMax, uvRect.yMin));
                
                // add triangles
                vh.AddTriangle(vertIndex + 0, vertIndex + 1, vertIndex + 2);
                vh.AddTriangle(vertIndex + 0, vertIndex + 2, vertIndex + 3);

                // Each quad adds four vertices, so the next quad's triangle indices start four
                // higher.
                vertIndex += 4;
            }
        }
    }
}
