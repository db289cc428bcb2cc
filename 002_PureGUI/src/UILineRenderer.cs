/*
 * Draws a polyline as UI geometry. Each pair of consecutive points becomes a separate quad in the
 * graphic's colour, offset by width on both sides of the segment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class UILineRenderer : MaskableGraphic 
{
	public List<Vector2> points = new List<Vector2> ();
	public float width = 2f;

	public void UpdatePoints(List<Vector2> points)
	{
		// Keeps the caller's list itself rather than a copy, so later edits to that list appear at
		// the next mesh rebuild, which SetVerticesDirty requests.
		this.points = points;

		SetVerticesDirty ();
	}

	protected override void OnPopulateMesh (VertexHelper vh)
	{
		base.OnPopulateMesh (vh);
		
		// Discards the default rectangle the base Graphic adds.
		vh.Clear ();
		
		if (points.Count < 2) return;
		
		using(var iterator = points.GetEnumerator())
		{
			iterator.MoveNext();
			
			Vector2 from = iterator.Current;
			
			while(iterator.MoveNext())
			{
				Vector2 to = iterator.Current;
				
				UIVertex[] uiVertex = new UIVertex[4];
				
				var diff = to - from;

				// A zero-length segment normalizes to zero, which collapses its quad to a point.
				var normDiff = diff.normalized;
				// This vector is perpendicular to the segment. Example: from (0,0) to (10,0) with
				// width 2 gives n2 (0,-2) and pN2 (0,2), so the quad spans y from 2 to -2 and is
				// four units thick.
				Vector2 n2 = new Vector2(normDiff.y, -1f * normDiff.x) * width;

				var pN2 = -1f * new Vector2(normDiff.y, -1f * normDiff.x) * width;

				var p0 = from + pN2;
				var p1 = to + pN2;
				
				var p2 = to + n2; 
				var p3 = from + n2;

				uiVertex[0].position = new Vector2(p0.x, p0.y);
				uiVertex[0].color = color;
								
				uiVertex[1].position = new Vector2(p1.x, p1.y);
				uiVertex[1].color = color;
				
				uiVertex[2].position = new Vector2(p2.x, p2.y);
				uiVertex[2].color = color;
				
				uiVertex[3].position = new Vector2(p3.x, p3.y);
				uiVertex[3].color = color;
				
				vh.AddUIVertexQuad(uiVertex);
				
				from = to;
			}
		}
	}
}
