/*
 * An invisible UI Graphic: it clears its mesh so nothing is drawn, yet keeps the RectTransform
 * area the button places around itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer)), ExecuteInEditMode, RequireComponent(typeof(RectTransform))]
    public class Fx_BtnExpander : Graphic
    {
		 protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();			
        }
    }
}
